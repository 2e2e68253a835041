using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// Lists the codec database's codecs with whether each is installed.
	/// </summary>
	public class form_installa : Form
	{
		public form_installa(MainForm mf) { }
	}
}

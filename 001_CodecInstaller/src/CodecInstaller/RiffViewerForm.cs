using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// Shows a RIFF file's chunk tree.
	/// </summary>
	public class RiffViewerForm : Form
	{
		public RiffViewerForm(string file) { }
	}
}

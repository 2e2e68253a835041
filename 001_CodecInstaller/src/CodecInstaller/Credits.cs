using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// About box.
	/// </summary>
	public class Credits : Form
	{
		public bool ChiudiAutomaticamente;
		public int tempomax;
	}
}

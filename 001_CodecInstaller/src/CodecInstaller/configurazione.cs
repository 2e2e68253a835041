using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// Settings: language and days between automatic update checks.
	/// </summary>
	public class configurazione : Form
	{
		public bool restartRequired;
	}
}

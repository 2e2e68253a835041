using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// Shows a video's description.
	/// </summary>
	public class Film : Form
	{
		public Film(string fileVideo) { }
	}
}

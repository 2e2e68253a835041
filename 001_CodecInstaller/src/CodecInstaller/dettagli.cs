using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// A filter's details.
	/// </summary>
	public class dettagli : Form
	{
		public dettagli(Codec codec) { }
	}
}

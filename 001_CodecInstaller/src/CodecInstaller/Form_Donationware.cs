using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// Asks for a donation.
	/// </summary>
	public class Form_Donationware : Form
	{
	}
}

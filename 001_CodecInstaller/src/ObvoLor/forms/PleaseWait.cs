using System.Windows.Forms;

namespace ObvoLor.forms
{
	/// <summary>
	/// "Please wait" while codecs are detected.
	/// </summary>
	public class PleaseWait : Form
	{
	}
}

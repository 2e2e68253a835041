using System;
using System.Windows.Forms;

namespace ObvoLor.forms
{
	/// <summary>
	/// Shows an unhandled error; Abort when the user chooses to quit.
	/// </summary>
	public class Form_Exception : Form
	{
		public Form_Exception(Exception exception, string application) { }
	}
}

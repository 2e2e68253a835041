using System;
using System.Windows.Forms;

namespace ObvoLor.forms
{
	/// <summary>
	/// Shows an error with the program's version.
	/// </summary>
	public class Form_Bug : Form
	{
		public Form_Bug(Exception exception) { }
	}
}

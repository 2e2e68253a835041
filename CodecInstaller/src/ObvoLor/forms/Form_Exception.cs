using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoLor.forms
{
	/// <summary>
	/// Shows an unhandled error as Form_Bug does; Quit closes it with Abort, Continue with Cancel.
	/// </summary>
	public class Form_Exception : Form_Bug
	{
		private Button btnEsci;

		public Form_Exception(Exception exception, string application)
			: base(exception)
		{
			this.btnEsci = new System.Windows.Forms.Button();
			this.btnEsci.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnEsci.DialogResult = DialogResult.Abort;
			this.btnEsci.Location = new Point(266, 220);
			this.btnEsci.Size = new Size(100, 25);
			this.btnEsci.Text = "Quit";
			this.btnChiudi.Text = "Continue";
			this.Controls.Add(this.btnEsci);
			this.Text = application + " - unexpected error";
		}
	}
}

/*
 * A fixed tool window, kept off the taskbar, whose only content is a centred label with the wait
 * message.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObvoLor.forms
{
	/// <summary>
	/// "Please wait" while codecs are detected; closing it stops the wait.
	/// </summary>
	public class PleaseWait : Form
	{
		private Label lblAttendere;

		public PleaseWait()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblAttendere = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblAttendere
			// 
			this.lblAttendere.Dock = DockStyle.Fill;
			this.lblAttendere.Text = "Please wait: detecting the installed codecs...";
			this.lblAttendere.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// PleaseWait
			// 
			this.ClientSize = new Size(320, 80);
			this.Controls.Add(this.lblAttendere);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = Application.ProductName;
			this.ResumeLayout(false);
		}
	}
}

/*
 * Builds a read-only report from the product name, the version and the exception text. Close,
 * which is also the Cancel button, ends the dialog with Cancel. Copying shows a message only when
 * Misc.SetClipboardText returns true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrinoNor.Utils;

namespace ObvoLor.forms
{
	/// <summary>
	/// Shows an error with the program's version; a button copies this report to the clipboard.
	/// </summary>
	public class Form_Bug : Form
	{
		/// <summary>
		/// Form_Exception relabels btnChiudi through these protected fields.
		/// </summary>
		protected TextBox txtReport;
		protected Button btnCopia;
		protected Button btnChiudi;

		public Form_Bug(Exception exception)
		{
			InitializeComponent();
			this.Icon = CodecInstaller.MainForm.MainIcon;
			this.txtReport.Text = Application.ProductName + " " + Application.ProductVersion + "\r\n" + exception.ToString();
		}

		private void InitializeComponent()
		{
			this.txtReport = new System.Windows.Forms.TextBox();
			this.btnCopia = new System.Windows.Forms.Button();
			this.btnChiudi = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtReport
			// 
			this.txtReport.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.txtReport.Location = new Point(12, 12);
			this.txtReport.Multiline = true;
			this.txtReport.ReadOnly = true;
			this.txtReport.ScrollBars = ScrollBars.Both;
			this.txtReport.Size = new Size(460, 200);
			this.txtReport.TabStop = false;
			// 
			// btnCopia
			// 
			this.btnCopia.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnCopia.Location = new Point(12, 220);
			this.btnCopia.Size = new Size(150, 25);
			this.btnCopia.Text = "Copy the report";
			this.btnCopia.Click += new EventHandler(this.btnCopia_Click);
			// 
			// btnChiudi
			// 
			this.btnChiudi.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnChiudi.DialogResult = DialogResult.Cancel;
			this.btnChiudi.Location = new Point(372, 220);
			this.btnChiudi.Size = new Size(100, 25);
			this.btnChiudi.Text = "Close";
			// 
			// Form_Bug
			// 
			this.CancelButton = this.btnChiudi;
			this.ClientSize = new Size(484, 257);
			this.Controls.Add(this.txtReport);
			this.Controls.Add(this.btnCopia);
			this.Controls.Add(this.btnChiudi);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = Application.ProductName + " - error";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void btnCopia_Click(object sender, EventArgs e)
		{
			if(Misc.SetClipboardText(this.txtReport.Text))
				MessageBox.Show(CodecInstaller.MainForm.Trans.GetString("reportSuccess"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}

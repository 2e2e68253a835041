/*
 * A fixed dialog asking for a donation. Donate opens the translated website address and closes it
 * with OK; Not now or Escape closes it with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrinoNor.Utils;

namespace CodecInstaller
{
	/// <summary>
	/// Asks for a donation; its button opens the website.
	/// </summary>
	public class Form_Donationware : Form
	{
		private Label lblDona;
		private Button btnDona;
		private Button btnChiudi;

		public Form_Donationware()
		{
			InitializeComponent();
			this.Icon = MainForm.MainIcon;
		}

		private void InitializeComponent()
		{
			this.lblDona = new System.Windows.Forms.Label();
			this.btnDona = new System.Windows.Forms.Button();
			this.btnChiudi = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDona
			// 
			this.lblDona.Location = new Point(12, 12);
			this.lblDona.Size = new Size(356, 60);
			this.lblDona.Text = Application.ProductName + " is free. If it has been useful to you, please consider a small donation: it keeps the program alive.";
			// 
			// btnDona
			// 
			this.btnDona.DialogResult = DialogResult.OK;
			this.btnDona.Location = new Point(162, 80);
			this.btnDona.Size = new Size(100, 25);
			this.btnDona.Text = "Donate...";
			this.btnDona.Click += new EventHandler(this.btnDona_Click);
			// 
			// btnChiudi
			// 
			this.btnChiudi.DialogResult = DialogResult.Cancel;
			this.btnChiudi.Location = new Point(268, 80);
			this.btnChiudi.Size = new Size(100, 25);
			this.btnChiudi.Text = "Not now";
			// 
			// Form_Donationware
			// 
			this.AcceptButton = this.btnDona;
			this.CancelButton = this.btnChiudi;
			this.ClientSize = new Size(380, 117);
			this.Controls.Add(this.lblDona);
			this.Controls.Add(this.btnDona);
			this.Controls.Add(this.btnChiudi);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Support " + Application.ProductName;
			this.ResumeLayout(false);
		}

		private void btnDona_Click(object sender, EventArgs e)
		{
			Internet.OpenUrl(MainForm.Trans.GetString("websiteInfo"));
		}
	}
}

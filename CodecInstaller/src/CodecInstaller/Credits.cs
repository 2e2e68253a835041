/*
 * An About dialog whose labels come from the product data, the translated website string and the
 * current language's credits. The caller must set ChiudiAutomaticamente and tempomax before the
 * form loads, because Credits_Load reads them once to start the closing timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using BrinoNor.Utils;

namespace CodecInstaller
{
	/// <summary>
	/// About box: name, version, website and the credits of the current language. With
	/// ChiudiAutomaticamente it closes by itself after tempomax seconds.
	/// </summary>
	public class Credits : Form
	{
		public bool ChiudiAutomaticamente;
		public int tempomax;
		private IContainer components;
		private Label lblProgramma;
		private LinkLabel lnkSito;
		private Label lblCrediti;
		private Button btnOK;
		private Timer timer1;

		public Credits()
		{
			InitializeComponent();
			this.Icon = MainForm.MainIcon;
			this.lblProgramma.Text = Application.ProductName + " " + Application.ProductVersion;
			this.lnkSito.Text = MainForm.Trans.GetString("websiteInfo");
			this.lblCrediti.Text = configurazione.LeggiLingua(new CultureInfo(MainForm.Trans.CurrentLanguage)).Credits;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblProgramma = new System.Windows.Forms.Label();
			this.lnkSito = new System.Windows.Forms.LinkLabel();
			this.lblCrediti = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// lblProgramma
			// 
			this.lblProgramma.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
			this.lblProgramma.Location = new Point(12, 12);
			this.lblProgramma.Size = new Size(316, 25);
			// 
			// lnkSito
			// 
			this.lnkSito.Location = new Point(12, 45);
			this.lnkSito.Size = new Size(316, 20);
			this.lnkSito.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkSito_LinkClicked);
			// 
			// lblCrediti
			// 
			this.lblCrediti.Location = new Point(12, 70);
			this.lblCrediti.Size = new Size(316, 40);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(253, 115);
			this.btnOK.Size = new Size(75, 25);
			this.btnOK.Text = "OK";
			// 
			// timer1
			// 
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			// 
			// Credits
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnOK;
			this.ClientSize = new Size(340, 152);
			this.Controls.Add(this.lblProgramma);
			this.Controls.Add(this.lnkSito);
			this.Controls.Add(this.lblCrediti);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "About " + Application.ProductName;
			this.Load += new EventHandler(this.Credits_Load);
			this.ResumeLayout(false);
		}

		private void Credits_Load(object sender, EventArgs e)
		{
			if(this.ChiudiAutomaticamente)
			{
				// tempomax is in seconds and Interval in milliseconds, so 5 becomes 5000; a
				// tempomax of zero or less makes the Interval setter throw.
				this.timer1.Interval = this.tempomax * 1000;
				this.timer1.Start();
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			this.Close();
		}

		private void lnkSito_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The link's own text is the address opened, so the translated websiteInfo string must
			// be a usable address.
			Internet.OpenUrl(this.lnkSito.Text);
		}
	}
}

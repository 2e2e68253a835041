/*
 * The settings dialog. Its constructor collects the languages into a sorted combo box with the
 * current one selected, and shows the update interval. btnOK_Click writes both back to SharedStuff
 * and sets restartRequired, which the caller reads after the dialog closes. LeggiLingua describes
 * each language by creating LangSettings under that UI culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BrinoNor;

namespace CodecInstaller
{
	/// <summary>
	/// Settings: language and days between automatic update checks. The languages are English,
	/// built in, and each language pack (a culture folder) beside the exe.
	/// </summary>
	public class configurazione : Form
	{
		public bool restartRequired;
		private Label lblLingua;
		private ComboBox cmbLingua;
		private Label lblGiorni;
		private NumericUpDown numGiorni;
		private Button btnOK;
		private Button btnAnnulla;

		public configurazione()
		{
			InitializeComponent();
			this.Icon = MainForm.MainIcon;
			List<LinguaTraduzione> lingue = new List<LinguaTraduzione>();
			lingue.Add(LeggiLingua(new CultureInfo("en")));
			// A folder beside the exe counts as a language pack when its name is a culture name;
			// any other name makes CultureInfo throw ArgumentException, and that folder is
			// skipped.
			foreach(string cartella in Directory.GetDirectories(Application.StartupPath))
			{
				try { lingue.Add(LeggiLingua(new CultureInfo(Path.GetFileName(cartella)))); }
				catch(ArgumentException) { }
			}
			lingue.Sort();
			foreach(LinguaTraduzione lingua in lingue)
			{
				this.cmbLingua.Items.Add(lingua);
				if(lingua.LanguageCode == MainForm.Trans.CurrentLanguage)
					this.cmbLingua.SelectedItem = lingua;
			}
			// numGiorni accepts only 1 to 365, so a stored interval outside that range makes this
			// assignment throw.
			this.numGiorni.Value = SharedStuff.UpdateEvery;
		}

		/// <summary>
		/// The language's description: LangSettings' three labels read in that culture.
		/// </summary>
		internal static LinguaTraduzione LeggiLingua(CultureInfo cultura)
		{
			// The UI culture is swapped so LangSettings loads that culture's resources; the
			// finally puts the old culture back even if construction throws.
			CultureInfo prima = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = cultura;
			try
			{
				using(LangSettings ls = new LangSettings())
					return new LinguaTraduzione(cultura.Name, ls.Controls["languageName_Translated"].Text, ls.Controls["languageName_English"].Text, ls.Controls["translatorSettings"].Text);
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = prima;
			}
		}

		private void InitializeComponent()
		{
			this.lblLingua = new System.Windows.Forms.Label();
			this.cmbLingua = new System.Windows.Forms.ComboBox();
			this.lblGiorni = new System.Windows.Forms.Label();
			this.numGiorni = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnAnnulla = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numGiorni)).BeginInit();
			this.SuspendLayout();
			// 
			// lblLingua
			// 
			this.lblLingua.Location = new Point(12, 15);
			this.lblLingua.Size = new Size(120, 20);
			this.lblLingua.Text = "Language:";
			// 
			// cmbLingua
			// 
			this.cmbLingua.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbLingua.Location = new Point(140, 12);
			this.cmbLingua.Size = new Size(200, 21);
			// 
			// lblGiorni
			// 
			this.lblGiorni.Location = new Point(12, 47);
			this.lblGiorni.Size = new Size(200, 20);
			this.lblGiorni.Text = "Days between update checks:";
			// 
			// numGiorni
			// 
			this.numGiorni.Location = new Point(280, 45);
			this.numGiorni.Maximum = 365;
			this.numGiorni.Minimum = 1;
			this.numGiorni.Size = new Size(60, 20);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(184, 80);
			this.btnOK.Size = new Size(75, 25);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnAnnulla
			// 
			this.btnAnnulla.DialogResult = DialogResult.Cancel;
			this.btnAnnulla.Location = new Point(265, 80);
			this.btnAnnulla.Size = new Size(75, 25);
			this.btnAnnulla.Text = "Cancel";
			// 
			// configurazione
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnAnnulla;
			this.ClientSize = new Size(352, 117);
			this.Controls.Add(this.lblLingua);
			this.Controls.Add(this.cmbLingua);
			this.Controls.Add(this.lblGiorni);
			this.Controls.Add(this.numGiorni);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnAnnulla);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Settings";
			((System.ComponentModel.ISupportInitialize)(this.numGiorni)).EndInit();
			this.ResumeLayout(false);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string lingua = ((LinguaTraduzione)this.cmbLingua.SelectedItem).LanguageCode;
			// restartRequired is true only when the chosen code differs from the running language.
			this.restartRequired = lingua != MainForm.Trans.CurrentLanguage;
			SharedStuff.Language = lingua;
			SharedStuff.UpdateEvery = (int)this.numGiorni.Value;
		}
	}
}

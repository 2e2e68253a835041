using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrinoNor;

namespace CodecInstaller
{
	/// <summary>
	/// The installed-codecs window. Detection runs on a worker thread and fills the lists through
	/// Invoke; closing the window only hides it, as MainForm shows the same instance again.
	/// </summary>
	public class form_lista : Form
	{
		private TabControl tabControl1;
		private ListView[] liste = new ListView[4];
		private Button btnAggiorna;

		DetectionEngine de = new DetectionEngine();
		internal List<Codec> DriverV;
		internal List<Codec> CodecDatabase;

		public form_lista()
		{
			InitializeComponent();
			this.Icon = MainForm.MainIcon;
			// The handle that detection's Invoke needs: MainForm's CreateControl makes none for a
			// form not yet shown.
			this.CreateHandle();
		}

		private void InitializeComponent()
		{
			this.tabControl1 = new TabControl();
			this.btnAggiorna = new Button();
			this.SuspendLayout();
			string[] titoli = { "Video", "Audio", "Other", "General" };
			for (int i = 0; i < 4; i++)
			{
				ListView l = this.liste[i] = new ListView();
				l.Dock = DockStyle.Fill;
				l.View = View.Details;
				l.FullRowSelect = true;
				l.Columns.Add("Name", 250);
				l.Columns.Add("Merit", 80);
				l.Columns.Add("File", 250);
				l.ItemActivate += new EventHandler(this.lista_ItemActivate);
				TabPage page = new TabPage(titoli[i]);
				page.Controls.Add(l);
				this.tabControl1.TabPages.Add(page);
			}
			this.tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tabControl1.Location = new Point(8, 8);
			this.tabControl1.Size = new Size(624, 380);
			this.btnAggiorna.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnAggiorna.Enabled = false;
			this.btnAggiorna.Location = new Point(532, 396);
			this.btnAggiorna.Size = new Size(100, 26);
			this.btnAggiorna.Text = "Detect again";
			this.btnAggiorna.Click += new EventHandler(this.btnAggiorna_Click);
			this.ClientSize = new Size(640, 430);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.btnAggiorna);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Installed codecs";
			this.FormClosing += new FormClosingEventHandler(this.form_lista_FormClosing);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Reads the codecs that the program knows from codecs.ini beside the exe: sections [1],
		/// [2]... up to the first one missing.
		/// </summary>
		public void caricaCodecDatabase()
		{
			Ini ini = new Ini(Path.Combine(Application.StartupPath, "codecs.ini"));
			List<Codec> db = new List<Codec>();
			string nome;
			for (int i = 1; (nome = ini.GetValue(i.ToString(), "nome")) != null; i++)
			{
				Codec c = new Codec(nome, ini.GetValue(i.ToString(), "indirizzo"));
				c.FourCC = ini.GetValue(i.ToString(), "fourcc");
				c.GUID = new Guid(ini.GetValue(i.ToString(), "clsid"));
				c.Compagnia = ini.GetValue(i.ToString(), "compagnia");
				c.Versione = ini.GetValue(i.ToString(), "versione");
				db.Add(c);
			}
			CodecDatabase = db;
		}

		/// <summary>
		/// Detects the filters of one group ('v', 'a', 'o' or 'g'), marks the database's codecs
		/// found so far, and shows the group's list.
		/// </summary>
		public void rilevazioneCompleta(char tipo)
		{
			de.codecInstallatiDaDirectShow(tipo);
			List<Codec>[] gruppi = { de.CodecInstallatiDirectShowV, de.CodecInstallatiDirectShowA, de.CodecInstallatiDirectShowO, de.CodecInstallatiDirectShowG };
			int n = "vaog".IndexOf(tipo);
			if (tipo == 'v')
				DriverV = gruppi[0];
			if (CodecDatabase != null)
				foreach (Codec c in CodecDatabase)
					c.IsInstalled = Array.Exists(gruppi, delegate(List<Codec> g) { return g != null && g.Exists(delegate(Codec d) { return d.GUID == c.GUID; }); });
			this.Invoke((MethodInvoker)delegate
			{
				liste[n].Items.Clear();
				foreach (Codec c in gruppi[n])
				{
					uint? merit = c.Merit;
					ListViewItem item = new ListViewItem(new string[] { c.Descrizione, merit == null ? "" : "0x" + merit.Value.ToString("x8"), c.Percorso });
					item.Tag = c;
					liste[n].Items.Add(item);
				}
			});
		}

		public void EnableUpdateButton()
		{
			this.btnAggiorna.Enabled = true;
		}

		private void btnAggiorna_Click(object sender, EventArgs e)
		{
			this.btnAggiorna.Enabled = false;
			MethodInvoker detect = delegate
			{
				try
				{
					rilevazioneCompleta('v');
					rilevazioneCompleta('a');
					rilevazioneCompleta('o');
					rilevazioneCompleta('g');
				}
				catch (Exception ex)
				{
					this.BeginInvoke((MethodInvoker)delegate { MainForm.SendBugReport(ex, this); });
				}
				this.BeginInvoke((MethodInvoker)EnableUpdateButton);
			};
			detect.BeginInvoke(null, null);
		}

		/// <summary>
		/// Opens the filter's details; when they end with OK the filter was changed, so the lists
		/// are detected again.
		/// </summary>
		private void lista_ItemActivate(object sender, EventArgs e)
		{
			// Mono raises ItemActivate on a double-click where no item is.
			if (((ListView)sender).SelectedItems.Count == 0) return;
			using (dettagli frm = new dettagli((Codec)((ListView)sender).SelectedItems[0].Tag))
			{
				if (frm.ShowDialog(this) == DialogResult.OK)
					btnAggiorna_Click(null, null);
			}
		}

		private void form_lista_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
		}
	}
}

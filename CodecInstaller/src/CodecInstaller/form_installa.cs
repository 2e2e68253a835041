/*
 * Shows one row per codec of the list form's database, green when it is marked installed and red
 * when not, with the Codec kept in the row's Tag. Activating a missing codec's row passes its
 * Percorso to Internet.OpenUrl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrinoNor.Utils;

namespace CodecInstaller
{
	/// <summary>
	/// Lists the codec database's codecs with whether each is installed; a missing one opens the
	/// address to get it.
	/// </summary>
	public class form_installa : Form
	{
		private ListView lista;
		private Label lblIstruzioni;

		public form_installa(MainForm mf)
		{
			InitializeComponent();
			this.Icon = MainForm.MainIcon;
			// The rows show IsInstalled as it is at construction; with no database loaded, the
			// list stays empty.
			if (mf.formLista.CodecDatabase != null)
				foreach (Codec c in mf.formLista.CodecDatabase)
				{
					ListViewItem item = new ListViewItem(new string[] { c.Descrizione, c.FourCC, c.Compagnia, c.Versione, c.IsInstalled ? "Installed" : "Missing" });
					item.ForeColor = c.IsInstalled ? Color.Green : Color.Red;
					item.Tag = c;
					this.lista.Items.Add(item);
				}
		}

		private void InitializeComponent()
		{
			this.lista = new ListView();
			this.lblIstruzioni = new Label();
			this.SuspendLayout();
			this.lista.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lista.Columns.Add("Codec", 220);
			this.lista.Columns.Add("FourCC", 70);
			this.lista.Columns.Add("Company", 140);
			this.lista.Columns.Add("Version", 70);
			this.lista.Columns.Add("State", 80);
			this.lista.FullRowSelect = true;
			this.lista.Location = new Point(8, 8);
			this.lista.Size = new Size(604, 270);
			this.lista.View = View.Details;
			this.lista.ItemActivate += new EventHandler(this.lista_ItemActivate);
			this.lblIstruzioni.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.lblIstruzioni.AutoSize = true;
			this.lblIstruzioni.Location = new Point(8, 288);
			this.lblIstruzioni.Text = "Double-click a missing codec to open the page where you can get it.";
			this.ClientSize = new Size(620, 312);
			this.Controls.Add(this.lista);
			this.Controls.Add(this.lblIstruzioni);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Install codecs";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void lista_ItemActivate(object sender, EventArgs e)
		{
			// Mono raises ItemActivate on a double-click where no item is.
			if (this.lista.SelectedItems.Count == 0) return;
			Codec c = (Codec)this.lista.SelectedItems[0].Tag;
			if (!c.IsInstalled)
				Internet.OpenUrl(c.Percorso);
		}
	}
}

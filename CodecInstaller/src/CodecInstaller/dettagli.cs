/*
 * A dialog showing a filter's details as text lines: name, CLSID, FourCC, file, merit, and the
 * company and version read from the file. Its button opens Form_RemoveFilter, and an OK there
 * closes this dialog with OK too, so the caller can tell the filter changed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// A filter's details. Ends with OK when Form_RemoveFilter changed the filter.
	/// </summary>
	public class dettagli : Form
	{
		private TextBox txtDettagli;
		private Button btnRimuovi;
		private Button btnChiudi;
		private Codec codec;

		public dettagli(Codec codec)
		{
			InitializeComponent();
			this.Icon = MainForm.MainIcon;
			this.codec = codec;
			this.Text = codec.Descrizione;

			// The file's company and version, where the file has them.
			string compagnia = null, versione = null;
			// A missing or unreadable file leaves company and version null, so their lines are
			// dropped.
			try
			{
				FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(codec.Percorso);
				compagnia = fvi.CompanyName;
				versione = fvi.FileVersion;
			}
			catch { }
			uint? merit = codec.Merit;
			// Names and values alternate in one array, so the loop below steps by two; a known
			// merit shows as eight hex digits, 255 as 0x000000ff.
			string[] voci = { "Name", codec.Descrizione, "CLSID", codec.GUID.ToString("B"), "FourCC", codec.FourCC, "File", codec.Percorso,
				"Merit", merit == null ? null : "0x" + merit.Value.ToString("x8"), "Company", compagnia, "Version", versione };
			StringBuilder sb = new StringBuilder();
			// Pairs whose value is null or empty are left out, so no line shows an empty value.
			for (int i = 0; i < voci.Length; i += 2)
				if (!string.IsNullOrEmpty(voci[i + 1]))
					sb.Append(voci[i]).Append(": ").Append(voci[i + 1]).Append("\r\n");
			this.txtDettagli.Text = sb.ToString();
		}

		private void InitializeComponent()
		{
			this.txtDettagli = new TextBox();
			this.btnRimuovi = new Button();
			this.btnChiudi = new Button();
			this.SuspendLayout();
			this.txtDettagli.Location = new Point(8, 8);
			this.txtDettagli.Multiline = true;
			this.txtDettagli.ReadOnly = true;
			this.txtDettagli.ScrollBars = ScrollBars.Vertical;
			this.txtDettagli.Size = new Size(464, 130);
			this.btnRimuovi.Location = new Point(8, 146);
			this.btnRimuovi.Size = new Size(220, 26);
			this.btnRimuovi.Text = "Change priority or unregister...";
			this.btnRimuovi.Click += new EventHandler(this.btnRimuovi_Click);
			this.btnChiudi.DialogResult = DialogResult.Cancel;
			this.btnChiudi.Location = new Point(372, 146);
			this.btnChiudi.Size = new Size(100, 26);
			this.btnChiudi.Text = "Close";
			this.CancelButton = this.btnChiudi;
			this.ClientSize = new Size(480, 180);
			this.Controls.Add(this.txtDettagli);
			this.Controls.Add(this.btnRimuovi);
			this.Controls.Add(this.btnChiudi);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		private void btnRimuovi_Click(object sender, EventArgs e)
		{
			using (Form_RemoveFilter frm = new Form_RemoveFilter(codec))
			{
				// Setting DialogResult on this modal form closes it with OK.
				if (frm.ShowDialog(this) == DialogResult.OK)
					this.DialogResult = DialogResult.OK;
			}
		}
	}
}

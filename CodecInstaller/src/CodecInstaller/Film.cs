/*
 * A window listing a video file's name and size, then, read through TagLib, its duration, picture
 * size and each stream codec's description, one row per property.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// Shows a video's description: name, size, length, picture size and the codecs of its
	/// streams.
	/// </summary>
	public class Film : Form
	{
		private ListView lstProprieta;
		private ColumnHeader colNome;
		private ColumnHeader colValore;

		public Film(string fileVideo)
		{
			InitializeComponent();
			this.Icon = MainForm.MainIcon;
			FileInfo fi = new FileInfo(fileVideo);
			this.Text = fi.Name;
			aggiungi("Name", fi.Name);
			aggiungi("Size", String.Format("{0:N0} bytes", fi.Length));
			// If TagLib fails, any rows added before the failure stay, and one error row with the
			// exception message follows them.
			try
			{
				using(TagLib.File file = TagLib.File.Create(fileVideo))
				{
					// hh holds only hours 0 to 23, so a duration of a day or more shows without
					// its days.
					aggiungi("Length", file.Properties.Duration.ToString(@"hh\:mm\:ss\.fff"));
					aggiungi("Picture size", file.Properties.VideoWidth + " x " + file.Properties.VideoHeight);
					// Null entries in the codec list are skipped.
					foreach(TagLib.ICodec codec in file.Properties.Codecs)
						if(codec != null)
							aggiungi(codec.MediaTypes + " codec", codec.Description);
				}
			}
			catch(Exception ex)
			{
				aggiungi(MainForm.Trans.GetString("errore"), ex.Message);
			}
		}

		private void InitializeComponent()
		{
			this.lstProprieta = new System.Windows.Forms.ListView();
			this.colNome = new System.Windows.Forms.ColumnHeader();
			this.colValore = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lstProprieta
			// 
			this.lstProprieta.Columns.AddRange(new ColumnHeader[] { this.colNome, this.colValore });
			this.lstProprieta.Dock = DockStyle.Fill;
			this.lstProprieta.FullRowSelect = true;
			this.lstProprieta.View = View.Details;
			this.colNome.Text = "Property";
			this.colNome.Width = 120;
			this.colValore.Text = "Value";
			this.colValore.Width = 300;
			// 
			// Film
			// 
			this.ClientSize = new Size(440, 200);
			this.Controls.Add(this.lstProprieta);
			this.ResumeLayout(false);
		}

		private void aggiungi(string nome, string valore)
		{
			this.lstProprieta.Items.Add(new ListViewItem(new string[] { nome, valore }));
		}
	}
}

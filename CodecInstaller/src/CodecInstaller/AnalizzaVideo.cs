using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CodecInstaller
{
	/// <summary>
	/// The analysis panel of an AVI file: frame size, rate, count, length, and the codecs its video
	/// and audio streams need, as the codec database knows them.
	/// </summary>
	public class AnalizzaVideo : UserControl, IAnalysisPanel
	{
		private MainForm mf;
		private TableLayoutPanel tabella;
		private StringBuilder report = new StringBuilder();

		public AnalizzaVideo(MainForm mf)
		{
			this.mf = mf;
			this.tabella = new TableLayoutPanel();
			this.tabella.ColumnCount = 2;
			this.tabella.Dock = DockStyle.Fill;
			this.Controls.Add(this.tabella);
			this.Size = new System.Drawing.Size(554, 150);
		}

		/// <summary>
		/// Reads the AVI headers; false if the file can't be read as an AVI.
		/// </summary>
		public bool AnalizzaAvi(string file, string ext)
		{
			try
			{
				using (FileStream stream = File.OpenRead(file))
				{
					RiffFile riff = new RiffFile(stream, 10);
					RiffList hdrl = (RiffList) riff.Chunks.Find(c => c.Type == "hdrl");
					RiffChunk avih = hdrl.Chunks.Find(c => c.Type == "avih");
					double fps = 1000000.0 / leggiInt(stream, avih, 0);
					int frames = leggiInt(stream, avih, 16);

					aggiungi("Frame size", leggiInt(stream, avih, 32) + " x " + leggiInt(stream, avih, 36), false);
					aggiungi("Frame rate", fps.ToString("0.###") + " fps", false);
					aggiungi("Frames", frames.ToString(), false);
					aggiungi("Length", TimeSpan.FromSeconds(Math.Round(frames / fps)).ToString(), false);

					foreach (RiffChunk strl in hdrl.Chunks)
					{
						if (strl.Type != "strl") continue;
						RiffChunk strh = ((RiffList) strl).Chunks.Find(c => c.Type == "strh");
						RiffChunk strf = ((RiffList) strl).Chunks.Find(c => c.Type == "strf");
						switch (leggiFourCC(stream, strh, 0))
						{
							case "vids":
								// biCompression of the BITMAPINFOHEADER
								aggiungiCodec("Video codec", leggiFourCC(stream, strf, 16).ToUpperInvariant());
								break;
							case "auds":
								// wFormatTag of the WAVEFORMATEX
								aggiungiCodec("Audio codec", (leggiInt(stream, strf, 0) & 0xFFFF).ToString("X4"));
								break;
						}
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static byte[] leggi(Stream stream, RiffChunk chunk, int offset)
		{
			byte[] buffer = new byte[4];
			stream.Position = chunk.StreamPosition + 8 + offset;
			if (stream.Read(buffer, 0, 4) < 4) throw new InvalidFormatException();
			return buffer;
		}

		private static int leggiInt(Stream stream, RiffChunk chunk, int offset)
		{
			return BitConverter.ToInt32(leggi(stream, chunk, offset), 0);
		}

		private static string leggiFourCC(Stream stream, RiffChunk chunk, int offset)
		{
			return Encoding.ASCII.GetString(leggi(stream, chunk, offset));
		}

		/// <summary>
		/// The codec database's entry for the FourCC or format tag, an installed one first; a
		/// missing codec gets a link to the install window.
		/// </summary>
		private void aggiungiCodec(string chiave, string fourCC)
		{
			Codec codec = null;
			if (this.mf.formLista.CodecDatabase != null)
			{
				codec = this.mf.formLista.CodecDatabase.Find(c => c.FourCC == fourCC && c.IsInstalled)
					?? this.mf.formLista.CodecDatabase.Find(c => c.FourCC == fourCC);
			}
			if (codec == null)
			{
				aggiungi(chiave, fourCC + " - unknown codec", false);
				return;
			}
			LinkLabel link = aggiungi(chiave, string.Format("{0} - {1} {2} ({3}): {4}", fourCC, codec.Descrizione, codec.Versione, codec.Compagnia,
				codec.IsInstalled ? "installed" : "not installed, click to install it"), !codec.IsInstalled) as LinkLabel;
			if (link != null)
			{
				link.LinkClicked += delegate { this.mf.ApriFormInstalla(); };
			}
		}

		private Label aggiungi(string chiave, string valore, bool link)
		{
			Label lblChiave = new Label();
			lblChiave.Text = chiave + ":";
			lblChiave.AutoSize = true;
			Label lblValore = link ? new LinkLabel() : new Label();
			lblValore.Text = valore;
			lblValore.AutoSize = true;
			this.tabella.Controls.Add(lblChiave);
			this.tabella.Controls.Add(lblValore);
			this.report.AppendFormat(" {0}: {1}\r\n", chiave, valore);
			return lblValore;
		}

		public string CreateReport()
		{
			return this.report.ToString();
		}
	}
}

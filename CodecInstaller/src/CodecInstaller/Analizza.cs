/*
 * Identifies the format of a chosen file and shows details about it. A path change runs TrID on
 * the file and fills the list with the matches plus an entry for the file extension. Picking an
 * entry enables the frame and RIFF viewers where they apply, and fills panel1 with either an AVI
 * analysis panel or a property list built by reflection over TagLib properties and tags. The
 * render button has DirectShow build a graph for the file and lists the filters it used. Export
 * turns the list, the panel and those filters into a text report on the clipboard.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using BrinoNor.Utils;
using static BrinoNor.SharedStuff;
using DirectShowLib;
using System.Reflection;
using System.Windows.Forms;
using ObvoLor.forms;
using BrinoNor.Media;

namespace CodecInstaller {
	public partial class Analizza : Form {
		/// <summary>
		/// Matched against the value's exact runtime type, so enums and other types skip the zero
		/// check and go straight to string conversion.
		/// </summary>
		private static Type[] numericTypes = new Type[] { typeof(long), typeof(ulong), typeof(int), typeof(uint), typeof(ushort), typeof(short), typeof(byte), typeof(float), typeof(double), typeof(decimal) };

		/// <summary>
		/// Null whenever the typed path does not name an existing file; write it through
		/// WorkingFile so the export and render buttons follow it.
		/// </summary>
		private string workingFile;
		private MainForm mf;

		/// <summary>
		/// True once btnRender_Click has run for the current file and cleared on every path change;
		/// the export report uses it to choose between listing filters and "Test not executed".
		/// </summary>
		private bool rendered;

		/// <summary>
		/// The file is only stored here, through the field and not the property; analysis starts in
		/// Analizza_Shown, when the path is put into the text box.
		/// </summary>
		public Analizza(MainForm mf, string file) {
			InitializeComponent();

			this.Icon = MainForm.MainIcon;

			this.mf = mf;

			this.txtFilePath.ImpostaPropietà();

			this.workingFile = file;
		}

		/// <summary>
		/// The setter keeps btnExport and btnRender enabled exactly while a file is set.
		/// </summary>
		private string WorkingFile {
			get {
				return this.workingFile;
			}
			set {
				this.workingFile = value;
				this.btnExport.Enabled =
					this.btnRender.Enabled =
					this.workingFile != null;
			}
		}

		private void Analizza_Shown(object sender, EventArgs e) {
			if (this.WorkingFile != null) {
				// Setting Text raises txtFilePath_TextChanged, which runs the whole analysis.
				this.txtFilePath.Text = this.WorkingFile;
			}
		}

		private void btnBrowse_Click(object sender, EventArgs e) {
			using (OpenFileDialog fileDialog = new OpenFileDialog()) {
				fileDialog.Filter = "All files|*.*|Video files|*.mpg;*.avi;*.wmv;*.mpeg;*.mpe;*.mpv2;*.mpg;*.m1v;*.m2v;*.divx;*.mp4;*.m4v;*.mkv"
					 + "|Audio files|*.wav;*.mpa;*.mp2;*.mp3;*.au;*.aif;*.aiff;*.snd;*.wma;*.mid;*.ac3;*.midi;*.kar;*.rmi;*.ogg;*.m4a;*.ape"
					 + "|Applications|*.exe;*.bat;*.com;*.zip;*.rar;*.7z;*.ace;*.src;*.r*"
					 + "|Image files|*.jpg;*.gif;*.bmp;*.tga;*.png"
					;

				if (fileDialog.ShowDialog() == DialogResult.OK) {
					// Only the text is set; TextChanged then runs the analysis.
					this.txtFilePath.Text = fileDialog.FileName;
				}
			}
		}

		/// <summary>
		/// Every edit throws away the previous results (list entries, filter labels, render flag)
		/// before checking the new path.
		/// </summary>
		private void txtFilePath_TextChanged(object sender, EventArgs e) {
			this.listPossibilities.Items.Clear();
			this.pulisciCtrls();
			this.rendered = false;

			this.listPossibilities.SelectedIndex = -1;
			this.WorkingFile = this.txtFilePath.Text.Trim();
			// A missing or partly typed path clears WorkingFile, which disables export and render,
			// and leaves the list empty.
			if (!System.IO.File.Exists(this.WorkingFile)) {
				this.WorkingFile = null;
				return;
			}

			// Detection failures are not fatal: TrIDNotFoundException is ignored silently, other
			// errors are shown, and in every case the extension entry is still added below.
			List<TrIDItem> analizza = null;
			try {
				analizza = TrID.AnalyzeFile(this.WorkingFile);
			} catch (TrIDNotFoundException) {
			} catch (System.ComponentModel.Win32Exception win32Ex) {
				MessageBox.Show(win32Ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (analizza != null && analizza.Count > 0) {
				foreach (TrIDItem id in analizza) {
					this.listPossibilities.Items.Add(id);
				}
			}

			// The extension entry is always last, with value 0. For example, "clip.avi" adds
			// ".AVI", and a name with no extension gives an empty extension. Selecting index 0
			// raises SelectedIndexChanged for the first entry.
			this.listPossibilities.Items.Add(new TrIDItem(0, System.IO.Path.GetExtension(this.WorkingFile).ToUpperInvariant(), "File extension"));
			this.listPossibilities.SelectedIndex = 0;
		}

		private void listPossibilities_SelectedIndexChanged(object sender, EventArgs e) {
			// Both viewer buttons start disabled, so an extension not in the switch leaves them
			// off.
			this.btnFrames.Enabled = false;
			this.btnRiff.Enabled = false;

			if (this.listPossibilities.SelectedIndex == -1) {
				return;
			}

			TrIDItem curItem = (TrIDItem) this.listPossibilities.SelectedItem;

			// Here the extension is upper-cased; the comparisons further down use Extension
			// exactly as stored.
			switch (curItem.Extension == null ? "" : curItem.Extension.ToUpperInvariant()) {
				case ".AVI":
				case ".DIVX":
					this.btnFrames.Enabled = true;
					this.btnRiff.Enabled = true;
					break;

				case ".WAV":
					this.btnFrames.Enabled = false;
					this.btnRiff.Enabled = true;
					break;

				case ".MPG/MPEG":
				case ".MPEG/MPG":
				case ".MPEG":
				case ".MPG":
				case ".MPE":
				case ".MPV2":
					this.btnFrames.Enabled = true;
					this.btnRiff.Enabled = false;
					break;
			}

			// The old panel is disposed and removed so that panel1.Controls[0] is always the
			// current analysis panel, which btnExport_Click reads.
			this.panel1.SuspendLayout();
			foreach (Control ctrl in this.panel1.Controls) {
				ctrl.Dispose();
			}
			this.panel1.Controls.Clear();
			this.panel1.ResumeLayout();

			try {
				bool avifieldsFilled = false;

				if (curItem.Extension == ".AVI" || curItem.Extension == ".DIVX") {
					AnalizzaVideo analyzePanel = new AnalizzaVideo(this.mf);
					// When AnalizzaAvi returns false, the panel is dropped and the TagLib path
					// below runs instead, reading AVI and DIVX files as RIFF.
					if (analyzePanel.AnalizzaAvi(this.WorkingFile, curItem.Extension)) {
						// done.
						analyzePanel.Dock = DockStyle.Fill;
						// The width is at least MinimumSize.Width. The height fits the panel and
						// keeps the space below panel1: with panel1.Top 100, a 300 px panel and 40
						// px below panel1, the client height becomes 443.
						this.ClientSize = new System.Drawing.Size(
							analyzePanel.Width < this.MinimumSize.Width ? this.MinimumSize.Width : analyzePanel.Width,
							this.panel1.Top + analyzePanel.Height + 3 + (this.ClientSize.Height - this.panel1.Bottom));
						this.panel1.Controls.Add(analyzePanel);
						avifieldsFilled = true;
					} else {
						analyzePanel.Dispose();
					}
				}

				if (!avifieldsFilled) {
					TagLib.File file;
					try {
						// Known extensions pick a concrete TagLib class; any other extension lets
						// TagLib.File.Create decide.
						switch (curItem.Extension) {
							case ".ASF":
							case ".WMA":
							case ".WMV":
								file = new TagLib.Asf.File(this.WorkingFile);
								break;
							case ".AVI":
							case ".DIVX":
							case ".WAV":
								file = new TagLib.Riff.File(this.WorkingFile);
								break;
							case ".FLAC":
								file = new TagLib.Flac.File(this.WorkingFile);
								break;
							case ".MPP":
							case ".MP+":
							case ".MPC":
								file = new TagLib.MusePack.File(this.WorkingFile);
								break;
							case ".MPG/MPEG":
							case ".MPEG/MPG":
							case ".MPEG":
							case ".MPG":
							case ".MPE":
							case ".MPV2":
								file = new TagLib.Mpeg.File(this.WorkingFile);
								break;
							case ".MP3":
							case ".AAC":
								file = new TagLib.Mpeg.AudioFile(this.WorkingFile);
								break;
							case ".MP4":
							case ".M4A":
							case ".M4V":
							case ".M4P":
								file = new TagLib.Mpeg4.File(this.WorkingFile);
								break;
							case ".OGG":
								file = new TagLib.Ogg.File(this.WorkingFile);
								break;
							case ".WV":
								file = new TagLib.WavPack.File(this.WorkingFile);
								break;
							default:
								file = TagLib.File.Create(this.WorkingFile);
								break;
						}
					} catch (TagLib.CorruptFileException) {
						// Clearing the selection re-enters SelectedIndexChanged with -1, which
						// disables both viewer buttons before the message appears.
						this.listPossibilities.SelectedIndex = -1;
						MessageBox.Show(Translations.GetString("fileSeemsCorrupted"), Application.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					} catch (TagLib.UnsupportedFormatException) {
						// An unsupported format returns silently; the finally block still shrinks
						// the form, because panel1 is empty.
						return;
					} catch (Exception ex) {
						this.listPossibilities.SelectedIndex = -1;
						MessageBox.Show(ex.Message, Application.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					#region analisi del tag
					// Created lazily on the first non-null object, so a file with no readable
					// properties or tags gets no panel.
					PropertiesList pnlProp = null;
					// ci sarà un oggetto con le propietà che non vanno come listpair, poi dei Tag
					List<object> analisys = new List<object>();
					analisys.Add(file.Properties);
					// Each TagTypes name is parsed back and tested as a flag against the tags
					// present on disk; a tag that fails to load is skipped.
					analisys.AddRange(Enum.GetNames(typeof(TagLib.TagTypes)));
					foreach (object ana in analisys) {
						object analyzable = null;
						if (ana is string) {
							TagLib.TagTypes curTag = (TagLib.TagTypes) Enum.Parse(typeof(TagLib.TagTypes), ana.ToString());
							if ((file.TagTypesOnDisk & curTag) != 0) {
								try {
									analyzable = file.GetTag(curTag);
								} catch { }
							}
						} else {
							analyzable = ana;
						}

						if (analyzable != null) {
							if (pnlProp == null) {
								pnlProp = new PropertiesList();
								pnlProp.Dock = DockStyle.Fill;
								this.ClientSize = new System.Drawing.Size(
									pnlProp.Width < this.MinimumSize.Width ? this.MinimumSize.Width : pnlProp.Width,
									this.panel1.Top + pnlProp.Height + 3 + (this.ClientSize.Height - this.panel1.Bottom));
								this.panel1.Controls.Add(pnlProp);
							}

							// A reflection failure on one object shows the bug form and moves on
							// to the next tag.
							try {
								this.fillListFromObject(pnlProp, analyzable);
							} catch (Exception exReflection) {
								using (Form_Bug fb = new Form_Bug(exReflection)) {
									fb.Owner = this;
									fb.ShowDialog();
									fb.Owner = null;
								}
							}
						}
					}
					#endregion
				}

			} finally {
				// Runs on the early returns too, so the form falls back to MinimumSize whenever no
				// panel was added.
				if (this.panel1.Controls.Count == 0) {
					this.Size = this.MinimumSize;
				}
			}

		}

		/// <summary>
		/// Walks the public instance properties and skips obsolete ones and null values. Arrays add
		/// one row per element under the same key, and ICodec elements add their Description.
		/// Generic lists of ICodec add descriptions; other generic types add nothing. Other classes
		/// except string are walked recursively into the same list, and everything else becomes a
		/// single row.
		/// </summary>
		private void fillListFromObject(PropertiesList pnl, object reflectionTarget) {
			if (reflectionTarget == null) { return; }
			Type t = reflectionTarget.GetType();
			PropertyInfo[] props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			foreach (PropertyInfo pInfo in props) {
				// mi salto le proprietà obsolete
				if (pInfo.GetCustomAttributes(typeof(ObsoleteAttribute), false).Length > 0) { continue; }

				string key = pInfo.Name;
				object value = pInfo.GetValue(reflectionTarget, null);
				if (value != null) {
					Type vType = value.GetType();
					if (vType.IsArray) {
						// explode goes onto the key name; codecs (an ICodec array in TagLib 2.3) by their
						// description, as the List<ICodec> branch below
						Array values = (Array) value;
						foreach (object singleValue in values) {
							this.addToPnl(key, singleValue is TagLib.ICodec ? ((TagLib.ICodec) singleValue).Description : singleValue, pnl);
						}
					} else if (vType.IsGenericType) {
						// only export List<*>
						if (vType.Name != null && vType.Name.Contains("List")) {
							// get the type of the arguments
							Type vTypeA = vType.GetGenericArguments()[0];
							if (vTypeA == typeof(TagLib.ICodec)) {
								// convert the all stuff in strings;
								List<TagLib.ICodec> multipleValue = (List<TagLib.ICodec>) value;
								foreach (TagLib.ICodec codec in multipleValue) {
									if (codec != null) {
										this.addToPnl(key, codec.Description, pnl);
									}
								}
							}
						}
					} else if (vType.IsClass && vType != typeof(string)) {
						// nested classes of custom classes
						this.fillListFromObject(pnl, value);
					} else {
						// Primitives, strings, enums and other value types end up here; addToPnl
						// decides whether they are shown.
						this.addToPnl(key, value, pnl);
					}
				}
			}
		}

		/// <summary>
		/// Rows named IsEmpty or RiffInfo are skipped at any depth. Numeric zeros, NaN and empty
		/// strings are dropped too, so an int 0 adds nothing while 44100 adds "44100".
		/// </summary>
		private void addToPnl(string key, object value, PropertiesList pnl) {
			// some fixing
			if (key == "IsEmpty" || key == "RiffInfo")
				return;

			if (value == null)
				return;

			// Only an exact type match gets the zero and NaN checks; for example, a bool false
			// still becomes the row "False".
			Type t = value.GetType();
			foreach (Type nType in numericTypes) {
				if (nType == t) {
					// NaN is checked before Convert.ToDecimal, which throws an OverflowException
					// for NaN.
					if (value.Equals(double.NaN) || value.Equals(float.NaN))
						return;
					decimal valoreNumerico = Convert.ToDecimal(value);
					if (valoreNumerico == 0)
						return;
					break; // valore
				}
			}

			// Non-numeric values, and numbers that passed the checks, are shown as their
			// Convert.ToString text; an empty result adds no row.
			string valore = Convert.ToString(value);
			if (valore == null || valore.Length == 0)
				return;

			pnl.Add(key, valore);
		}

		private void Analizza_FormClosing(object sender, FormClosingEventArgs e) {
			// Brings the owning window to the front as this dialog closes.
			if (this.Owner != null) {
				this.Owner.BringToFront();
			}
		}

		/// <summary>
		/// Builds the report in this order: header, possible formats, the detailed panel report,
		/// then the render filters.
		/// </summary>
		private void btnExport_Click(object sender, EventArgs e) {
			if (this.WorkingFile == null) return;

			StringBuilder report = new StringBuilder();

			report.AppendFormat("CodecInstaller {0} file analysis report.\r\n", Application.ProductVersion);
			report.AppendLine("-------------------------");
			report.AppendFormat("File: '{0}'\r\n", this.WorkingFile);
			report.AppendLine("Possible formats:");

			foreach (TrIDItem poss in this.listPossibilities.Items) {
				report.AppendFormat(" - {0}\r\n", poss.ToString());
			}
			report.AppendLine();
			report.AppendLine();

			report.AppendLine("Detailed analysis:");
			if (this.panel1.Controls.Count != 0) {
				// Relies on panel1 holding just the current analysis panel, as set up by
				// listPossibilities_SelectedIndexChanged.
				IAnalysisPanel analysysPanel = this.panel1.Controls[0] as IAnalysisPanel;
				report.AppendLine(analysysPanel.CreateReport());
			} else {
				report.AppendLine("Not available");
			}

			report.AppendLine(" Filters used for rendering:");
			if (this.rendered) {
				report.AppendLine("  Video:");
				if(this.flowLayoutPanel1.Controls.Count > 0){
					foreach(Control ctrl in this.flowLayoutPanel1.Controls){
						// Only LinkLabels are filter names, so the "-" separators and the red
						// error labels are left out of the report.
						LinkLabel l = ctrl as LinkLabel;
						if (l != null) {
							report.Append("   ").AppendLine(l.Text);
						}
					}
				}else{
					report.AppendLine("   None");
				}

				report.AppendLine("  Audio:");
				if (this.flowLayoutPanel2.Controls.Count > 0) {
					foreach (Control ctrl in this.flowLayoutPanel2.Controls) {
						LinkLabel l = ctrl as LinkLabel;
						if (l != null) {
							report.Append("   ").AppendLine(l.Text);
						}
					}
				} else {
					report.AppendLine("   None");
				}
			} else {
				report.AppendLine("  Test not executed");
			}

			// The success message appears only when SetClipboardText reports success.
			if (Misc.SetClipboardText(report.ToString())) {
				MessageBox.Show(Translations.GetString("reportSuccess"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void bntClose_Click(object sender, EventArgs e) {
			this.Close();
		}

		private void txtFilePath_DragEnter(object sender, DragEventArgs e) {
			// Accepts file lists and plain text; the form itself uses the same two handlers, so a
			// drop anywhere on it works.
			if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.StringFormat)) {
				e.Effect = DragDropEffects.Copy;
			} else {
				e.Effect = DragDropEffects.None;
			}
		}

		private void txtFilePath_DragDrop(object sender, DragEventArgs e) {
			string filename;
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				// Only the first of several dropped files is used; setting Text starts the
				// analysis.
				filename = ((string[]) e.Data.GetData(DataFormats.FileDrop))[0];
			} else if (e.Data.GetDataPresent(DataFormats.StringFormat)) {
				filename = (string) e.Data.GetData(DataFormats.StringFormat);
			} else {
				return;
			}
			this.txtFilePath.Text = filename;
		}

		private void btnFrames_Click(object sender, EventArgs e) {
			if (this.listPossibilities.SelectedIndex == -1) { return; }
			TrIDItem curItem = (TrIDItem) this.listPossibilities.SelectedItem;
			// The viewer receives the extension of the selected entry, not the file's real
			// extension.
			using (FramesViewerForm frmViewer = new FramesViewerForm(this.WorkingFile, curItem.Extension)) {
				frmViewer.ShowDialog();
			}
		}

		private void btnRiff_Click(object sender, EventArgs e) {
			if (this.listPossibilities.SelectedIndex == -1) { return; }

			using (RiffViewerForm frmViewer = new RiffViewerForm(this.WorkingFile)) {
				frmViewer.ShowDialog();
			}
		}

		private void pulisciCtrls() {
			pulischiCtrl(this.flowLayoutPanel1);
			pulischiCtrl(this.flowLayoutPanel2);
		}

		/// <summary>
		/// Copies the children before clearing, so disposing them does not change the collection
		/// while it is being walked.
		/// </summary>
		private static void pulischiCtrl(Control parentControl) {
			Control[] ctrlToRemove = new Control[parentControl.Controls.Count];
			parentControl.Controls.CopyTo(ctrlToRemove, 0);
			parentControl.Controls.Clear();
			foreach (Control ctrl in ctrlToRemove) {
				ctrl.Dispose();
			}
		}

		private void btnRender_Click(object sender, EventArgs e) {
			if (this.WorkingFile == null) { return; }

			this.pulisciCtrls();
			IGraphBuilder graph;
			IMediaControl mc;
			try {
				// Creating the COM filter graph fails where DirectShow is unavailable; the error
				// labels are shown and rendered stays false.
				DirectShowLib.FilterGraph fg = new DirectShowLib.FilterGraph();
				graph = (IGraphBuilder) fg;
				mc = (IMediaControl) fg;
			} catch {
				this.addTextLabel(this.flowLayoutPanel1, MainForm.Trans.GetString("anResDirectshowFailed"), Color.Red, false);
				this.addTextLabel(this.flowLayoutPanel2, "Be sure you have an recent DirectX version on your system.", Color.Red, false);
				return;
			}

			int hr;
			try {
				// Any HRESULT other than 0 is reported with its text, but enumeration goes on, so
				// the filters that were added are still listed.
				if ((hr = mc.RenderFile(this.WorkingFile)) != 0) {
					this.addTextLabel(this.flowLayoutPanel1, MainForm.Trans.GetString("anResDirectshowFailed"), Color.Red, false);
					this.addTextLabel(this.flowLayoutPanel2, DsError.GetErrorText(hr), Color.Red, false);
				}
			} catch (Exception ex) {
				this.addTextLabel(this.flowLayoutPanel1, MainForm.Trans.GetString("anResDirectshowFailed"), Color.Red, false);
				this.addTextLabel(this.flowLayoutPanel2, ex.Message, Color.Red, false);
			}

			List<Codec> videoCodecs = new List<Codec>();
			List<Codec> audioCodecs = new List<Codec>();

			IEnumFilters enumFilters;
			graph.EnumFilters(out enumFilters);

			IBaseFilter[] baseFilterArray = new IBaseFilter[1];

			// Next returns 0 while it still fetched a filter; each one is released in the finally
			// below.
			while (enumFilters.Next(1, baseFilterArray, IntPtr.Zero) == 0) {
				IBaseFilter baseFilter = baseFilterArray[0];

				try {
					Guid clsid;
					FilterInfo filterInfo;
					string name;

					baseFilter.GetClassID(out clsid);
					baseFilter.QueryFilterInfo(out filterInfo);

					name = filterInfo.achName;
					// QueryFilterInfo hands a reference to the graph, released here
					if (filterInfo.pGraph != null && System.Runtime.InteropServices.Marshal.IsComObject(filterInfo.pGraph)) {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(filterInfo.pGraph);
					}

					// The filter named after the file path is skipped; continue still runs the
					// finally block, which releases it.
					if (name == this.WorkingFile) {
						continue;
					}

					// A filter counts as audio or video if any media type on any of its pins has
					// that major type.
					bool hasAudio = false;
					bool hasVideo = false;

					IEnumPins enumPins;
					baseFilter.EnumPins(out enumPins);
					IPin[] pinArray = new IPin[1];
					while (enumPins.Next(1, pinArray, IntPtr.Zero) == 0) {
						IPin pin = pinArray[0];

						IEnumMediaTypes enumMediaTypes;
						pin.EnumMediaTypes(out enumMediaTypes);
						AMMediaType[] mediaTypeArray = new AMMediaType[1];
						while (enumMediaTypes.Next(1, mediaTypeArray, IntPtr.Zero) == 0) {
							AMMediaType mediaType = mediaTypeArray[0];
							if (mediaType.majorType == MayorTypes.MEDIATYPE_Video) {
								hasVideo = true;
							} else if (mediaType.majorType == MayorTypes.MEDIATYPE_Audio) {
								hasAudio = true;
							}
							DsUtils.FreeAMMediaType(mediaType);
						}
						if (System.Runtime.InteropServices.Marshal.IsComObject(enumMediaTypes)) System.Runtime.InteropServices.Marshal.ReleaseComObject(enumMediaTypes);
						if (System.Runtime.InteropServices.Marshal.IsComObject(pin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(pin);
					}
					if (System.Runtime.InteropServices.Marshal.IsComObject(enumPins)) System.Runtime.InteropServices.Marshal.ReleaseComObject(enumPins);

					Codec codec = new Codec(clsid);
					codec.Descrizione = name;

					// A filter with both kinds goes in both lists; one with neither is put in the
					// video list.
					if (hasAudio && hasVideo) {
						audioCodecs.Add(codec);
						videoCodecs.Add(codec);
					} else if (hasAudio) {
						audioCodecs.Add(codec);
					} else {
						videoCodecs.Add(codec);
					}
				} catch (Exception) {
					// don't care.
				} finally {
					if (System.Runtime.InteropServices.Marshal.IsComObject(baseFilter)) {
						System.Runtime.InteropServices.Marshal.ReleaseComObject(baseFilter);
					}
				}
			}

			// Shown in reverse enumeration order with "-" between names: filters enumerated as A,
			// B, C display as "C - B - A".
			videoCodecs.Reverse();
			for (int i = 0; i < videoCodecs.Count; i++) {
				Codec codec = videoCodecs[i];
				LinkLabel l = (LinkLabel) this.addTextLabel(this.flowLayoutPanel1, codec.Descrizione, Color.Green, true);
				// The codec rides on the label's Tag so that codecLinkLabel_LinkClicked can open
				// its details.
				l.Tag = codec;
				l.LinkClicked += new LinkLabelLinkClickedEventHandler(this.codecLinkLabel_LinkClicked);
				if (i != videoCodecs.Count - 1) {
					this.addTextLabel(this.flowLayoutPanel1, "-", this.ForeColor, false);
				}
			}

			audioCodecs.Reverse();
			for (int i = 0; i < audioCodecs.Count; i++) {
				Codec codec = audioCodecs[i];
				LinkLabel l = (LinkLabel) this.addTextLabel(this.flowLayoutPanel2, codec.Descrizione, Color.Green, true);
				l.Tag = codec;
				l.LinkClicked += new LinkLabelLinkClickedEventHandler(this.codecLinkLabel_LinkClicked);
				if (i != audioCodecs.Count - 1) {
					this.addTextLabel(this.flowLayoutPanel2, "-", this.ForeColor, false);
				}
			}

			try {
				// questo va messo in un try perchè in alcuni sistemi ha creato problemi (erano gli stessi che non leggevano il file avi)
				System.Runtime.InteropServices.Marshal.ReleaseComObject(graph);
			} catch { }

			// Set even when RenderFile failed, so the export then lists whatever filters were
			// found.
			this.rendered = true;
		}

		private void codecLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			LinkLabel l = (LinkLabel) sender;
			// The Tag was set in btnRender_Click, on every link label this handler is attached to.
			Codec codec = (Codec) l.Tag;
			using (dettagli codecDetails = new dettagli(codec)) {
				codecDetails.ShowDialog();
			}
		}

		/// <summary>
		/// Returns the label so callers can attach a Tag and a click handler; link and visited
		/// colors match, so a clicked name keeps its color.
		/// </summary>
		private Label addTextLabel(Panel parentControl, string text, Color color, bool linkLabel) {
			Label addedLabel;
			if (linkLabel) {
				addedLabel = new LinkLabel();
				((LinkLabel) addedLabel).LinkColor = color;
				((LinkLabel) addedLabel).VisitedLinkColor = color;
			} else {
				addedLabel = new Label();
			}
			addedLabel.Text = text;
			addedLabel.ForeColor = color;
			addedLabel.AutoSize = true;
			addedLabel.Margin = Padding.Empty;
			parentControl.Controls.Add(addedLabel);
			return addedLabel;
		}
	}
}

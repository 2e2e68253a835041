/*
 * Drives the analysis window, Analizza, as a user would and reads its private controls through
 * reflection to check the TrID guesses, the per-format panels, the exported report and the RIFF
 * and frames viewers, over the media files MediaFiles provides. Open shows the window inside
 * Dialogs.Run and pumps the message loop until the path box is filled, so any box raised while
 * loading is answered and recorded. Viewer tests work inside the answer callback of Dialogs.Run,
 * which sees each modal window once per timer tick. Tests that move TrID.exe or register sample
 * filters put things back in finally blocks, so later tests see the usual setup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CodecInstaller;
using Xunit;

namespace Tests
{
	public class AnalysisTests
	{
		/// <summary>
		/// Reads a private instance field by its exact name; a wrong name makes GetField return
		/// null and the call throw NullReferenceException, and a wrong T throws
		/// InvalidCastException.
		/// </summary>
		static T Field<T>(object o, string name)
		{
			return (T) o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		static void Pump(Func<bool> done)
		{
			// Gives up after 200 rounds of 20 ms, about 4 seconds, without failing; an unfinished
			// window then shows up in the caller's assertions instead.
			for (int i = 0; i < 200 && !done(); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
		}

		/// <summary>
		/// Opens the analysis window on file, as the main window does, and waits for the guesses;
		/// the dialogs it shows are answered with OK.
		/// </summary>
		static Analizza Open(MainForm mf, string file, List<string> shown = null)
		{
			Analizza frm = new Analizza(mf, file);
			// Loading counts as finished once txtFilePath holds text; until then every modal box
			// is answered with OK and its text collected.
			List<string> texts = Dialogs.Run(() => { frm.Show(); Pump(() => Field<Control>(frm, "txtFilePath").Text.Length > 0); });
			if (shown != null) shown.AddRange(texts);
			return frm;
		}

		/// <summary>
		/// The tree's nodes in order, indented by depth.
		/// </summary>
		static IEnumerable<string> Flat(TreeNode n)
		{
			// Depth-first, parent before children, two spaces more per level: a root "AVI  16838"
			// is followed by "  hdrl 306" and then "    avih 56".
			return new[] { n.Text }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(c => Flat(c).Select(x => "  " + x)));
		}

		static string[] Guesses(Analizza frm)
		{
			// The items are TrIDItem objects, whose ToString gives the "percent (extension)
			// description" text the tests compare.
			return Field<ListBox>(frm, "listPossibilities").Items.Cast<TrIDItem>().Select(t => t.ToString()).ToArray();
		}

		static Control Panel(Analizza frm)
		{
			// The format's own view is the first control in panel1: AnalizzaVideo for an AVI,
			// PropertiesList where TagLib values are shown.
			return Field<Panel>(frm, "panel1").Controls[0];
		}

		[Fact]
		public void TrIDRanksTheGuesses()
		{
			List<TrIDItem> items = TrID.AnalyzeFile(MediaFiles.Wav());
			// The best guess comes first, and the list keeps the order of the extensions checked
			// below.
			Assert.Equal("75.0% (.WAV) Waveform Audio (12/3)", items[0].ToString());
			Assert.Equal(new[] { ".WAV", ".RIFF" }, items.Select(i => i.Extension));
			Assert.Empty(TrID.AnalyzeFile(MediaFiles.Unknown()));
			// A text not in the expected form is refused with ArgumentException rather than giving
			// an empty item.
			Assert.Throws<ArgumentException>(() => new TrIDItem("Unknown!"));
		}

		[Fact]
		public void WithoutTrIDOnlyTheExtensionIsListed()
		{
			string trid = Path.Combine(Application.StartupPath, "TrID.exe");
			// With TrID.exe moved aside the analysis cannot run TrID, and finally moves it back
			// even when the assertion fails.
			File.Move(trid, trid + ".off");
			try
			{
				using (Analizza frm = Open(new MainForm(), MediaFiles.Avi()))
					Assert.Equal(new[] { "0.0% (.AVI) File extension" }, Guesses(frm));
			}
			finally
			{
				File.Move(trid + ".off", trid);
			}
		}

		[Fact]
		public void AviPanelShowsHeadersAndCodecs()
		{
			MainForm mf = new MainForm();
			Codec xvid = new Codec("Xvid MPEG-4 Video Codec", "xvid.ax") { FourCC = "XVID", Compagnia = "Xvid team", Versione = "1.3" };
			// The MP3 codec has no company or version, which yields the two spaces and the empty
			// "()" in the expected audio line.
			Codec mp3 = new Codec("MPEG Layer-3 Decoder", "l3codecx.ax") { FourCC = "0055", IsInstalled = true };
			mf.formLista.CodecDatabase = new List<Codec> { xvid, mp3 };
			using (Analizza frm = Open(mf, MediaFiles.Avi()))
			{
				Assert.StartsWith("66.7% (.AVI) Audio Video Interleave", Guesses(frm)[0]);
				AnalizzaVideo panel = (AnalizzaVideo) Panel(frm);
				Assert.Equal(" Frame size: 320 x 240\r\n Frame rate: 25 fps\r\n Frames: 30\r\n Length: 00:00:01\r\n"
					+ " Video codec: XVID - Xvid MPEG-4 Video Codec 1.3 (Xvid team): not installed, click to install it\r\n"
					+ " Audio codec: 0055 - MPEG Layer-3 Decoder  (): installed\r\n", panel.CreateReport());
				LinkLabel link = panel.Controls[0].Controls.OfType<LinkLabel>().Single();
				// OnLinkClicked is protected, so it is invoked by reflection to raise LinkClicked
				// as a real click would; the link must open the install window.
				typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
				// Single fails unless exactly one form_installa was opened by the click.
				Form install = Application.OpenForms.OfType<form_installa>().Single();
				install.Close();
			}
		}

		[Fact]
		public void AviThatIsNoAviFallsBackToTagLib()
		{
			string wav = MediaFiles.Wav(), avi = Path.ChangeExtension(wav, ".avi");
			// A WAV under an .avi name, so the guesses disagree with the extension.
			File.Copy(wav, avi, true);
			using (Analizza frm = Open(new MainForm(), avi))
			{
				// Choosing the guess at index 2 replaces the panel with a PropertiesList, whose
				// report must still carry the WAV's 8000 Hz rate.
				Field<ListBox>(frm, "listPossibilities").SelectedIndex = 2;
				Assert.Contains(" AudioSampleRate: 8000\r\n", ((PropertiesList) Panel(frm)).CreateReport());
			}
		}

		[Fact]
		public void PropertiesListShowsTagLibValues()
		{
			// Shared by both opens below, so the final check covers boxes raised by either file.
			List<string> shown = new List<string>();
			using (Analizza frm = Open(new MainForm(), MediaFiles.Mp3(), shown))
			{
				Assert.StartsWith("100.0% (.MP3) MP3 audio with ID3v2 tag", Guesses(frm)[0]);
				string report = ((PropertiesList) Panel(frm)).CreateReport();
				Assert.Contains(" Title: Test Song\r\n", report);
				Assert.Contains(" AudioSampleRate: 44100\r\n", report);
				// after the ReplayGain values, which TagLib gives as NaN
				Assert.Contains(" Publisher: Test Label\r\n", report);
			}
			using (Analizza frm = Open(new MainForm(), MediaFiles.Wav(true), shown))
			{
				Assert.Contains(" Title: Tone\r\n", ((PropertiesList) Panel(frm)).CreateReport());
			}
			Assert.Empty(shown);    // no error window
		}

		[Fact]
		public void ExportCopiesTheReport()
		{
			string wav = MediaFiles.Wav();
			using (Analizza frm = Open(new MainForm(), wav))
			{
				// Export raises exactly one box, its confirmation; the report itself is then read
				// back from the clipboard.
				Assert.Equal(new[] { "The report has been copied to the clipboard." }, Dialogs.Run(Field<Button>(frm, "btnExport").PerformClick));
				string report = Clipboard.GetText();
				Assert.Contains("File: '" + wav + "'\r\nPossible formats:\n - 75.0% (.WAV) Waveform Audio (12/3)\r\n", report);
				Assert.Contains(" - 0.0% (.WAV) File extension\r\n", report);
				Assert.Contains(" Codecs: PCM Audio\r\n", report);
				Assert.Contains(" AudioSampleRate: 8000\r\n", report);
				// Render was never clicked for this file, so the report says the test did not run.
				Assert.Contains("Test not executed", report);
			}
		}

		[Fact]
		public void MissingPathListsNothing()
		{
			using (Analizza frm = Open(new MainForm(), "/no/such/file.avi"))
			{
				Assert.Empty(Guesses(frm));
				// With no guesses there is nothing to report, so the export button stays disabled.
				Assert.False(Field<Button>(frm, "btnExport").Enabled);
			}
		}

		[Fact]
		public void RiffViewerShowsTheChunkTree()
		{
			using (Analizza frm = Open(new MainForm(), MediaFiles.Avi()))
			{
				TreeNode root = null;
				// The viewer's tree is captured inside the callback while the viewer is still
				// open, then the viewer is closed with Cancel.
				Dialogs.Run(Field<Button>(frm, "btnRiff").PerformClick, (f, t) => { root = Field<TreeView>(f, "tree").Nodes[0]; return DialogResult.Cancel; });
				Assert.Equal("AVI  16838|  hdrl 306|    avih 56|    strl 116|      strh 56|      strf 40|    strl 106|      strh 56|      strf 30|  movi 15544|    00dc 300|    01wb 417",
					string.Join("|", Flat(root).Take(12)));
				// Skip(69) must leave exactly two nodes, so the tree has 71: the last 01wb chunk
				// of movi and the top-level idx1.
				Assert.Equal(new[] { "    01wb 417", "  idx1 960" }, Flat(root).Skip(69));
			}
		}

		[Fact]
		public void FramesViewerMarksKeyFramesAndShowsTheLastOne()
		{
			foreach (string file in new[] { MediaFiles.Avi(), MediaFiles.Mpeg() })
			{
				using (Analizza frm = Open(new MainForm(), file))
				{
					bool[] items = null;
					string current = null, range = null;
					System.Drawing.Image last = null;
					bool done = false;
					var texts = Dialogs.Run(Field<Button>(frm, "btnFrames").PerformClick, (f, t) =>
					{
						// Boxes other than the viewer are answered with OK, so an error box would
						// show up in texts.
						if (!(f is FramesViewerForm)) return DialogResult.OK;
						var ctrl = Field<FrameDetectorTester.FramesStructureControl>(f, "framesCtrl");
						if (done) return DialogResult.Cancel;
						// Returning null keeps the viewer open while detection runs, shown by the
						// visible progress bar or an empty list, and after the items have been
						// captured.
						if (items != null || ctrl.Items.Count == 0 || Field<ProgressBar>(f, "progressBar1").Visible) return null;
						items = ctrl.Items.ToArray();
						// At 25 fps frame 10 sits at 10 / 25 = 0.4 s, the "0:0:0.400" checked
						// below.
						ctrl.SelectedIndex = 10;
						current = Field<Label>(f, "lblFramesCurrent").Text;
						range = Field<Label>(f, "lblFramesWindow").Text;
						// at 25 fps the viewer asks the grabber for frame 30 of 30; after this tick, so
						// that the timer answers a box it shows
						f.BeginInvoke((MethodInvoker)delegate { ctrl.SelectedIndex = 29; last = Field<PictureBox>(f, "pictureBox1").Image; done = true; });
						return null;
					});
					// A key frame every tenth frame: indexes 0, 10 and 20 are true, all other 27
					// of the 30 false.
					Assert.Equal(Enumerable.Range(0, 30).Select(i => i % 10 == 0), items);
					Assert.Equal("10 0:0:0.400", current);
					Assert.StartsWith("Frames 0 - ", range);
					Assert.Single(texts);    // the viewer itself: no error box
					Assert.Equal(new System.Drawing.Size(320, 240), last.Size);
				}
			}
		}

		[Fact]
		public void TruncatedAviIsReportedCorrupted()
		{
			string avi = Path.Combine(MediaFiles.Folder, "truncated.avi");
			// The first 10000 bytes keep the headers but cut the movi list short, while the RIFF
			// header still declares its full size.
			File.WriteAllBytes(avi, File.ReadAllBytes(MediaFiles.Avi()).Take(10000).ToArray());
			using (Analizza frm = Open(new MainForm(), avi))
			{
				TreeNode root = null;
				var texts = Dialogs.Run(Field<Button>(frm, "btnRiff").PerformClick, (f, t) =>
				{
					if (!(f is RiffViewerForm)) return DialogResult.OK;
					root = Field<TreeView>(f, "tree").Nodes[0];
					return DialogResult.Cancel;
				});
				Assert.Equal("Video corrupted", texts[0]);
				// The tree still shows the size the header declares, 16838, not the bytes left in
				// the file.
				Assert.StartsWith("AVI  16838|  hdrl 306|", string.Join("|", Flat(root)));
				bool reported = false;
				texts = Dialogs.Run(Field<Button>(frm, "btnFrames").PerformClick, (f, t) =>
				{
					// The frames viewer stays open until the key-frame error box has been
					// answered, then closes with Cancel.
					if (f is FramesViewerForm) return reported ? DialogResult.Cancel : (DialogResult?)null;
					reported |= t.StartsWith("An error occurred while trying to detect key frames");
					return DialogResult.OK;
				});
				Assert.Equal(new[] { "Video corrupted", "An error occurred while trying to detect key frames" }, texts.Take(2));
			}
		}

		static void Regsvr32(string args)
		{
			// Runs the regsvr32.exe next to the tests, not the system one, and waits so that the
			// registration is done before the test goes on.
			Process.Start(new ProcessStartInfo(Path.Combine(Application.StartupPath, "regsvr32.exe"), args) { UseShellExecute = false }).WaitForExit();
		}

		[Fact]
		public void RenderListsTheFiltersOfTheStreams()
		{
			string samples = Path.GetFullPath(Path.Combine(Application.StartupPath, "../../../../stubs/regsvr32/samples/"));
			Regsvr32("/s " + samples + "xvid.ax");
			Regsvr32("/s " + samples + "mp3dec.ax");
			try
			{
				using (Analizza frm = Open(new MainForm(), MediaFiles.Avi()))
				{
					// Render fills flowLayoutPanel1 with the filters of the video stream and
					// flowLayoutPanel2 with those of the audio stream; Single asserts one link in
					// each.
					Field<Button>(frm, "btnRender").PerformClick();
					Assert.Equal("Sample XviD Video Decoder", Field<FlowLayoutPanel>(frm, "flowLayoutPanel1").Controls.OfType<LinkLabel>().Single().Text);
					Assert.Equal("Sample MP3 Audio Decoder", Field<FlowLayoutPanel>(frm, "flowLayoutPanel2").Controls.OfType<LinkLabel>().Single().Text);
					// another file, not rendered: its report says so
					Field<Control>(frm, "txtFilePath").Text = MediaFiles.Wav();
					Dialogs.Run(Field<Button>(frm, "btnExport").PerformClick);
					Assert.Contains("  Test not executed", Clipboard.GetText());
				}
			}
			finally
			{
				// Unregisters both samples even when an assertion failed, so detection in other
				// tests does not list them.
				Regsvr32("/u /s " + samples + "xvid.ax");
				Regsvr32("/u /s " + samples + "mp3dec.ax");
			}
		}
	}
}

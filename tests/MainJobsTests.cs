// Tests of the main window's other jobs: description, settings, update check, guide, about,
// donation, wait, bug and exception windows.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrinoNor;
using CodecInstaller;
using CodecInstaller.Properties;
using ObvoLor.forms;
using Xunit;

namespace Tests
{
	public class MainJobsTests
	{
		static Button Bottone(Form f, string text)
		{
			// Only the form's direct children are searched, and the text must match exactly; First
			// throws if no button has it.
			return f.Controls.OfType<Button>().First(b => b.Text == text);
		}

		static object Chiama(object target, string method, params object[] args)
		{
			// Finds a private MainForm method, instance or static; pass null as target for a
			// static one.
			return typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
		}

		/// <summary>
		/// An uncompressed AVI of 10 black frames at 10 per second.
		/// </summary>
		static string Avi(int w, int h)
		{
			string path = Path.Combine(Path.GetTempPath(), "mainjobs.avi");
			// Sizes of the RIFF lists, each counting its 4-byte type tag: strl = tag + strh (8 +
			// 56) + strf (8 + 40) = 116, and hdrl adds avih (8 + 56) and strl's own 8-byte header.
			// For 64 x 48: frame = 64 * 48 * 3 = 9216, hdrl = 192, movi = 4 + 10 * 9224 = 92244.
			int frames = 10, frame = w * h * 3, strl = 4 + 64 + 48, hdrl = 4 + 64 + 8 + strl, movi = 4 + frames * (8 + frame);
			using(BinaryWriter bw = new BinaryWriter(File.Create(path)))
			{
				Action<string> fcc = s => bw.Write(Encoding.ASCII.GetBytes(s));
				Action<int[]> ints = a => { foreach(int i in a) bw.Write(i); };
				// RIFF size: "AVI " plus the hdrl and movi lists with their 8-byte headers and
				// idx1 with 16 bytes per frame; for 64 x 48 that gives 4 + 8 + 192 + 8 + 92244 + 8
				// + 160 = 92624.
				fcc("RIFF"); bw.Write(4 + 8 + hdrl + 8 + movi + 8 + 16 * frames); fcc("AVI ");
				fcc("LIST"); bw.Write(hdrl); fcc("hdrl");
				// 14 ints fill the 56-byte main header; 100000 microseconds per frame gives the 10
				// frames per second.
				fcc("avih"); bw.Write(56); ints(new[] { 100000, frame * 10, 0, 0x10, frames, 0, 1, frame, w, h, 0, 0, 0, 0 });
				fcc("LIST"); bw.Write(strl); fcc("strl");
				// Scale 1 and rate 10 give 10 fps; the last int packs the frame rectangle's right
				// and bottom edges as two 16-bit halves.
				fcc("strh"); bw.Write(56); fcc("vids"); fcc("DIB "); ints(new[] { 0, 0, 0, 1, 10, 0, frames, frame, -1, 0, 0, w | h << 16 });
				// The 40-byte bitmap header: 1 plane and 24 bits per pixel share one int, matching
				// the 3 bytes per pixel in frame.
				fcc("strf"); bw.Write(40); ints(new[] { 40, w, h, 1 | 24 << 16, 0, frame, 0, 0, 0, 0 });
				fcc("LIST"); bw.Write(movi); fcc("movi");
				for(int i = 0; i < frames; i++) { fcc("00db"); bw.Write(frame); bw.Write(new byte[frame]); }
				fcc("idx1"); bw.Write(16 * frames);
				// Index offsets count from the movi tag, so the first chunk is at 4 and each later
				// one 8 + frame bytes further on.
				for(int i = 0; i < frames; i++) { fcc("00db"); ints(new[] { 0x10, 4 + i * (8 + frame), frame }); }
			}
			return path;
		}

		[Fact]
		public void DescriptionShowsTheAviValues()
		{
			string avi = Avi(64, 48);
			using(Film frm = new Film(avi))
			{
				ListView lst = frm.Controls.OfType<ListView>().Single();
				string[] righe = lst.Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray();
				Assert.Equal("Name=mainjobs.avi", righe[0]);
				Assert.Equal("Size=" + new FileInfo(avi).Length.ToString("N0") + " bytes", righe[1]);
				// 10 frames at 10 per second make exactly one second.
				Assert.Equal("Length=00:00:01.000", righe[2]);
				Assert.Equal("Picture size=64 x 48", righe[3]);
				Assert.StartsWith("Video codec=", righe[4]);
			}
		}

		[Fact]
		public void SettingsListLanguagePacksAndSaveForTheNextStart()
		{
			// An Italian pack: a culture folder holding LangSettings' labels in Italian.
			string cartella = Path.Combine(Application.StartupPath, "it");
			// The satellite gets the main assembly's version so that the resource lookup accepts
			// it for the "it" culture.
			AssemblyName an = new AssemblyName("CodecInstaller.resources") { CultureInfo = new CultureInfo("it"), Version = typeof(MainForm).Assembly.GetName().Version };
			AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Save, cartella);
			IResourceWriter rw = ab.DefineDynamicModule("CodecInstaller.resources.dll", "CodecInstaller.resources.dll").DefineResource("BrinoNor.LangSettings.it.resources", "", ResourceAttributes.Public);
			rw.AddResource("languageName_Translated.Text", "Italiano");
			rw.AddResource("languageName_English.Text", "Italian");
			rw.AddResource("translatorSettings.Text", "Tester");
			Directory.CreateDirectory(cartella);
			ab.Save("CodecInstaller.resources.dll");
			try
			{
				using(configurazione frm = new configurazione())
				{
					// The assertions run inside the callback while the settings dialog is open;
					// null is returned because the OK click closes it.
					Dialogs.Run(() => frm.ShowDialog(), (f, t) => {
						ComboBox cmb = f.Controls.OfType<ComboBox>().Single();
						Assert.Equal(new[] { "English (English)", "Italiano (Italian)" }, cmb.Items.Cast<object>().Select(o => o.ToString()));
						Assert.Equal("English (English)", cmb.Text);
						cmb.SelectedIndex = 1;
						f.Controls.OfType<NumericUpDown>().Single().Value = 7;
						Bottone(f, "OK").PerformClick();
						return null;
					});
					// Changing the language requires a restart.
					Assert.True(frm.restartRequired);
				}
				// Reload reads the stored settings back, so the checks below prove the values were
				// saved.
				Settings.Default.Reload();
				Assert.Equal("it", Settings.Default.Language);
				Assert.Equal(7, Settings.Default.updateEvery);
				// a saved language this machine has no culture for falls back on English
				SharedStuff.Language = "xx-unknown";
				Assert.Equal("en", new Translations().CurrentLanguage);
			}
			finally
			{
				// Restores English and an interval of 14 so that later tests start from the usual
				// settings.
				SharedStuff.Language = "en";
				SharedStuff.UpdateEvery = 14;
				Directory.Delete(cartella, true);
			}
		}

		[Fact]
		public void UpdateCheckAsksTheServer()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			// Port 0 lets the system pick a free port, which is read and released for the stub to
			// bind.
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			string ini = Path.GetTempFileName();
			File.WriteAllText(ini, "[codecinstaller]\nversion=2.11.0.0\n[current]\nversion=2.10.4.0\n");
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Application.StartupPath, "../../../../stubs/versionchecker/bin/Debug/net48/versionchecker.exe") + "\" " + port + " \"" + ini + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using(Process server = Process.Start(psi))
			{
				try
				{
					// The stub prints its line only after its listener has started, so reading it
					// waits until requests can be served.
					server.StandardOutput.ReadLine();
					// Set only in memory; Reload in finally discards it.
					Settings.Default["versionCheckerUrl"] = "http://127.0.0.1:" + port + "/";
					Assert.Equal(new[] { "A new version is available.\r\nYour version: 2.10.4.0\r\nNewest version: 2.11.0.0\r\n\r\nOpen the website now?", "You can look for a new version on the website." },
						Dialogs.Run(() => new VersionChecker("codecinstaller").DoCheck(false), DialogResult.No));
					Assert.Equal(new[] { "You have the newest version." }, Dialogs.Run(() => new VersionChecker("current").DoCheck(false)));
					// The stub's "ERROR: unknown application nosuch" reply appears after "failed:"
					// without its "ERROR: " prefix.
					Assert.Equal(new[] { "The check for new versions failed: unknown application nosuch\r\nYou can look for a new version on the website." },
						Dialogs.Run(() => new VersionChecker("nosuch").DoCheck(false)));
				}
				finally
				{
					// The stub serves requests until it is killed.
					server.Kill();
					Settings.Default.Reload();
				}
			}
		}

		[Fact]
		public void GuideIsBesideTheExe()
		{
			string guida = Path.Combine(Application.StartupPath, "codecinstaller_faq.html");
			Assert.Contains("<title>CodecInstaller", File.ReadAllText(guida));
			// Mono can't hand a document to the desktop's opener: OpenUrl shows why, with the path.
			using(MainForm frm = new MainForm())
				Assert.EndsWith("codecinstaller_faq.html", Dialogs.Run(() => Chiama(frm, "menuGuide_Click", null, EventArgs.Empty)).Single());
		}

		[Fact]
		public void AboutClosesByItself()
		{
			using(Credits frm = new Credits())
			{
				frm.ChiudiAutomaticamente = true;
				frm.tempomax = 1;
				Stopwatch sw = Stopwatch.StartNew();
				DialogResult r = DialogResult.None;
				// The callback never answers within 10 seconds, so the dialog can only close by
				// itself; Abort after that is a guard against a hung test.
				Dialogs.Run(() => r = frm.ShowDialog(), (f, t) => sw.Elapsed.TotalSeconds > 10 ? DialogResult.Abort : (DialogResult?)null);
				Assert.Equal(DialogResult.Cancel, r);
				// Between 0.9 and 10 seconds, so it waited for tempomax = 1 second rather than
				// closing at once.
				Assert.InRange(sw.Elapsed.TotalSeconds, 0.9, 10);
				Assert.Contains(frm.Controls.Cast<Control>(), c => c.Text == "CodecInstaller 2.10.4.0");
				Assert.Contains(frm.Controls.Cast<Control>(), c => c.Text == "http://www.codec-help.example/english/");
			}
		}

		[Fact]
		public void DonationIsAskedAtTheSixthLaunch()
		{
			int prima = Settings.Default.Opened;
			// Loading raises Opened from 5 to 6, the launch that asks for a donation; the box is
			// answered with Cancel.
			Settings.Default.Opened = 5;
			try
			{
				using(MainForm frm = new MainForm())
					Assert.Equal(new[] { "Support CodecInstaller" }, Dialogs.Run(() => Chiama(frm, "MainForm_Load", null, EventArgs.Empty), DialogResult.Cancel));
			}
			finally
			{
				Settings.Default.Opened = prima;
			}
		}

		[Fact]
		public void ClosingPleaseWaitStopsTheWait()
		{
			using(Form owner = new Form())
			using(System.Windows.Forms.Timer t = new System.Windows.Forms.Timer())
			{
				bool rilevati = false;
				// On its first tick, 100 ms by default, the timer closes the wait window; Single
				// fails unless exactly one is open.
				t.Tick += delegate { Application.OpenForms.OfType<PleaseWait>().Single().Close(); };
				t.Start();
				Assert.False(MainForm.EnsureCodecsAreDetected(null, ref rilevati, owner));
				// The owner is enabled again after the wait has been cut short.
				Assert.True(owner.Enabled);
			}
		}

		[Fact]
		public void BugReportIsCopiedWithTheVersion()
		{
			bool copiato = false, confermato = false;
			// Copy shows its confirmation while the report is open; then the report is closed.
			string[] testi = Dialogs.Run(() => MainForm.SendBugReport(new InvalidOperationException("boom"), null), (f, t) => {
				// Any box other than the report is the copy confirmation; answering it lets the
				// report close on a later tick.
				if(!(f is Form_Bug)) { confermato = true; return DialogResult.OK; }
				// The copy click is queued after this tick returns, so the timer can answer the
				// confirmation box it raises.
				if(!copiato) f.BeginInvoke((MethodInvoker)Bottone(f, "Copy the report").PerformClick);
				copiato = true;
				return confermato ? DialogResult.OK : (DialogResult?)null;
			}).ToArray();
			Assert.Equal(new[] { "The report has been copied to the clipboard.", "CodecInstaller - error" }, testi);
			Assert.StartsWith("CodecInstaller 2.10.4.0\r\nSystem.InvalidOperationException: boom", Clipboard.GetText());
		}

		[Fact]
		public void ExceptionWindowContinuesOrQuits()
		{
			Exception ex = new InvalidOperationException("boom");
			// Continue: the handler returns and the program goes on.
			string titolo = null;
			// Continue closes the window itself, so null is returned; the caption is captured from
			// t.
			Dialogs.Run(() => Chiama(null, "Application_ThreadException", null, new ThreadExceptionEventArgs(ex)), (f, t) => { titolo = t; Bottone(f, "Continue").PerformClick(); return null; });
			Assert.Equal("codecinstaller - unexpected error", titolo);
			// Quit: Abort, on which the handler ends the program.
			using(Form_Exception frm = new Form_Exception(ex, "codecinstaller"))
			{
				DialogResult r = DialogResult.None;
				// Quit is shown with ShowDialog, so its result can be read as Abort.
				Dialogs.Run(() => r = frm.ShowDialog(), (f, t) => { Bottone(f, "Quit").PerformClick(); return null; });
				Assert.Equal(DialogResult.Abort, r);
			}
		}
	}
}

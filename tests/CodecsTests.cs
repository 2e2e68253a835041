// Installed codecs: detection and its lists, details, lowering a merit, unregistering, the
// /saveFilter and /unregisterFilter modes and the install window, over the sample filters
// registered with the regsvr32 stand-in.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CodecInstaller;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	public class CodecsTests
	{
		/// <summary>
		/// Every file in the samples folder, read once when the class is first used; Registra
		/// copies and registers each of them.
		/// </summary>
		static readonly string[] Campioni = Directory.GetFiles(Path.Combine(Application.StartupPath, "../../../../stubs/regsvr32/samples"));

		/// <summary>
		/// Copies the sample filter files to a folder of their own (lower case, as the program
		/// keeps paths) and registers them with the regsvr32 stand-in; returns the folder.
		/// </summary>
		static string Registra()
		{
			// A new folder named by a GUID on every call, so copies from earlier tests never clash
			// with this test's paths.
			string dir = Path.Combine(Path.GetTempPath(), "codecs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string s in Campioni)
			{
				string f = Path.Combine(dir, Path.GetFileName(s));
				File.Copy(s, f);
				Process.Start(Path.Combine(Application.StartupPath, "regsvr32.exe"), "/s \"" + f + "\"").WaitForExit();
			}
			return dir;
		}

		static form_lista Rileva(form_lista fl = null)
		{
			// Given an existing form, detection reruns on it, which lets a test see how the same
			// window's lists change after a removal.
			fl = fl ?? new form_lista();
			fl.caricaCodecDatabase();
			// rilevazioneCompleta is called once for each letter, in this order.
			foreach (char t in "vaog") fl.rilevazioneCompleta(t);
			return fl;
		}

		/// <summary>The names shown in one of the window's four lists.</summary>
		static string[] Lista(form_lista fl, int n)
		{
			// The window's first control is a TabControl, and each of its tab pages holds its
			// ListView as its first control; n runs from 0 to 3.
			ListView l = (ListView)((TabControl)fl.Controls[0]).TabPages[n].Controls[0];
			return l.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		static void RunApp(params string[] args)
		{
			// runApp is private and static, so it is invoked with a null target and the whole args
			// array as its one argument.
			typeof(MainForm).GetMethod("runApp", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
		}

		/// <summary>
		/// Runs action from a working folder without the tests' assemblies, as a user's start does:
		/// the program starts regsvr32 there.
		/// </summary>
		static void AltraCartella(Action action)
		{
			string cwd = Environment.CurrentDirectory;
			// The working folder is restored in finally, so a failing action does not leave later
			// tests running from the temp folder.
			Environment.CurrentDirectory = Path.GetTempPath();
			try { action(); }
			finally { Environment.CurrentDirectory = cwd; }
		}

		static Codec Trova(form_lista fl, string nome)
		{
			// First throws InvalidOperationException when no detected video filter has that
			// description.
			return fl.DriverV.First(c => c.Descrizione == nome);
		}

		[Fact]
		public void DetectionListsFiltersByGroupAndMarksTheDatabase()
		{
			Registra();
			form_lista fl = Rileva();
			Assert.Contains("Sample XviD Video Decoder", Lista(fl, 0));
			Assert.Contains("Sample MP3 Audio Decoder", Lista(fl, 1));
			Assert.Contains("Sample Subtitle Renderer", Lista(fl, 2));
			Assert.Contains("Sample AVI Splitter", Lista(fl, 3));
			// This sample is registered like the others yet must be in none of the four lists.
			Assert.DoesNotContain("Sample Old MPEG-4 Decoder", Enumerable.Range(0, 4).SelectMany(n => Lista(fl, n)));
			Assert.True(fl.CodecDatabase.First(c => c.FourCC == "XVID").IsInstalled);
			// 674F has no detected filter, so its database entry stays not installed.
			Assert.False(fl.CodecDatabase.First(c => c.FourCC == "674F").IsInstalled);
		}

		[Fact]
		public void DetailsChangePriorityLowersTheMeritBelowDetection()
		{
			Registra();
			form_lista fl = Rileva();
			Codec xvid = Trova(fl, "Sample XviD Video Decoder");
			dettagli d = new dettagli(xvid);
			// The merit before the change, 0x00600000, as registered.
			Assert.Contains("Merit: 0x00600000", d.Controls[0].Text);
			Assert.Contains("File: " + xvid.Percorso, d.Controls[0].Text);
			bool cliccato = false;
			// btnRimuovi_Click opens Form_RemoveFilter; every other box is answered Yes, while the
			// remove window itself is left open.
			var texts = Dialogs.Run(() => typeof(dettagli).GetMethod("btnRimuovi_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(d, new object[] { null, null }), (f, t) =>
			{
				if (!(f is Form_RemoveFilter)) return DialogResult.Yes;
				// Clicked after this tick returns, so that the timer answers the boxes it shows.
				if (!cliccato) f.BeginInvoke((MethodInvoker)((Button)f.Controls.Find("btnChangePriority", true)[0]).PerformClick);
				// cliccato stops a second click being queued on later ticks while the remove
				// window is still open.
				cliccato = true;
				return null;
			});
			Assert.Equal(DialogResult.OK, d.DialogResult);
			Assert.Equal(new[] { "Lower the priority of 'Sample XviD Video Decoder'?", "The filter's priority has been lowered." }, texts);
			// The merit drops from 0x600000 to 0x200000.
			Assert.Equal(0x200000u, xvid.Merit);
			// Detection rerun on the same window no longer lists the filter at its lowered merit.
			Assert.DoesNotContain("Sample XviD Video Decoder", Rileva(fl).DriverV.Select(c => c.Descrizione));
		}

		[Fact]
		public void ChangePriorityLowersALegacyDwordMerit()
		{
			Guid clsid = Guid.NewGuid();
			using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{" + clsid + "}"))
				k.SetValue("Merit", 0x600000, RegistryValueKind.DWord);
			Codec legacy = new Codec(clsid);
			Form_RemoveFilter frm = new Form_RemoveFilter(legacy);
			Assert.True(frm.Controls.Find("btnChangePriority", true)[0].Enabled);
			var texts = Dialogs.Run(() => typeof(Form_RemoveFilter).GetMethod("btnChangePriority_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { null, null }), DialogResult.Yes);
			Assert.Equal("The filter's priority has been lowered.", texts.Last());
			Assert.Equal(0x200000u, legacy.Merit);
		}

		[Fact]
		public void UnregisterOfAFileSharedWithAnotherFilterAsksAndRemovesIt()
		{
			Registra();
			form_lista fl = Rileva();
			Codec h264 = Trova(fl, "Sample H264 Video Decoder");
			string file = h264.Percorso;
			Form_RemoveFilter frm = new Form_RemoveFilter(h264);
			// Run from the temp folder with every box answered Yes, so the one question is
			// confirmed.
			var texts = Dialogs.Run(() => AltraCartella(() => typeof(Form_RemoveFilter).GetMethod("btnUnregister_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { null, null })), DialogResult.Yes);
			// Exactly one question, naming the AAC filter that shares the H264 filter's file.
			Assert.Equal(new[] { "'Sample H264 Video Decoder' is stored in the same file as 'Sample AAC Audio Decoder'. Unregistering it removes them too. Continue?" }, texts);
			Assert.False(File.Exists(file));
			Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\CLSID\{" + h264.GUID + "}"));
			// The AAC filter is gone from list 1 as well, since it lived in the deleted file.
			Assert.DoesNotContain("Sample AAC Audio Decoder", Lista(Rileva(fl), 1));
		}

		[Fact]
		public void UnregisterFilterModeSetsExitCodeWhenRegsvr32Fails()
		{
			string dir = Registra();
			// A working filter file is unregistered without any box, and the exit code stays 0.
			Assert.Empty(Dialogs.Run(() => AltraCartella(() => RunApp("/unregisterFilter", Path.Combine(dir, "divx.ax")))));
			Assert.Equal(0, Environment.ExitCode);
			Assert.False(File.Exists(Path.Combine(dir, "divx.ax")));
			Assert.DoesNotContain("Sample DivX Video Decoder", Rileva().DriverV.Select(c => c.Descrizione));
			// A text file has no DllUnregisterServer, so the next run must fail.
			File.WriteAllText(Path.Combine(dir, "divx.ax"), "no filter here");
			var texts = Dialogs.Run(() => RunApp("/unregisterFilter", Path.Combine(dir, "divx.ax")));
			Assert.StartsWith("Can't find DllUnregisterServer", texts.Single());
			Assert.Equal(-1, Environment.ExitCode);
			// Environment.ExitCode is process-wide and would otherwise become the test runner's
			// own exit code.
			Environment.ExitCode = 0;
		}

		[Fact]
		public void SaveFilterWritesTheBackupBack()
		{
			Registra();
			form_lista fl = new form_lista();
			fl.caricaCodecDatabase();
			Codec mp3 = fl.CodecDatabase.First(c => c.FourCC == "0055");
			string backup = Path.GetTempFileName();
			// The backup holds the merit as registered, 0x600000, before it is changed to 0x100.
			Form_Merit.CreateBackup(backup, new FilterDescription(mp3));
			mp3.Merit = 0x100;
			RunApp("/saveFilter", backup);
			Assert.Equal(0x600000u, mp3.Merit);
			// /saveFilter writes the merit back and then deletes the backup file.
			Assert.False(File.Exists(backup));
			// Without a path the mode shows one box and does nothing else.
			Assert.Equal(new[] { "parameters missing" }, Dialogs.Run(() => RunApp("/saveFilter")));
		}

		[Fact]
		public void ActivatingAListWithNothingSelectedDoesNothing()
		{
			Registra();
			MainForm mf = new MainForm();
			Rileva(mf.formLista);
			MethodInfo attiva = typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance);
			var liste = new[] { (ListView)((TabControl)mf.formLista.Controls[0]).TabPages[0].Controls[0], (ListView)new form_installa(mf).Controls[0] };
			// OnItemActivate is raised on the video list and on the install window's list with
			// nothing selected; no box may appear.
			Assert.Empty(Dialogs.Run(() => { foreach (ListView l in liste) attiva.Invoke(l, new object[] { EventArgs.Empty }); }));
		}

		[Fact]
		public void InstallWindowShowsWhichCodecsAreMissing()
		{
			Registra();
			MainForm mf = new MainForm();
			Rileva(mf.formLista);
			ListView l = (ListView)new form_installa(mf).Controls[0];
			// Maps column 1, the FourCC, to column 4, the state; ToDictionary would throw if two
			// rows shared a FourCC.
			var stati = l.Items.Cast<ListViewItem>().ToDictionary(i => i.SubItems[1].Text, i => i.SubItems[4].Text);
			Assert.Equal("Installed", stati["XVID"]);
			Assert.Equal("Missing", stati["674F"]);
		}
	}
}

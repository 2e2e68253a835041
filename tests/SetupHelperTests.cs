// Tests of setupHelper.exe, run as a process as the installer runs it; xdotool answers its dialog.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs setupHelper.exe as a child process and checks its exit codes and output. Start can
	/// point HOME and the registry path at a throwaway folder so settings land there, Answer
	/// presses a key in the window titled Setup, and Dummy runs a copy of sleep under a known name
	/// for the helper to look for.
	/// </summary>
	public class SetupHelperTests
	{
		static readonly string dir = AppDomain.CurrentDomain.BaseDirectory;

		static Process Start(string exe, string args, string home = null)
		{
			// UseShellExecute must be false to redirect output and change environment variables.
			ProcessStartInfo psi = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true };
			if(home != null) {
				psi.EnvironmentVariables["HOME"] = home;
				// With XDG_DATA_HOME removed, per-user data follows the new HOME, under
				// .local/share.
				psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
				psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
			}
			return Process.Start(psi);
		}

		static Process Helper(string args, string home = null)
		{
			return Start(Path.GetFullPath(Path.Combine(dir, "../../../../setupHelper/bin/Debug/net48/setupHelper.exe")), args, home);
		}

		static void Answer(string key)
		{
			// --sync makes xdotool wait until the window exists.
			Start("xdotool", "search --sync --name ^Setup$ key --window %1 " + key).WaitForExit(10000);
		}

		static Process Dummy()
		{
			string dummy = Path.Combine(Path.GetTempPath(), "setupDummy");
			// Overwrites any earlier copy; the process runs 60 seconds unless killed.
			File.Copy("/bin/sleep", dummy, true);
			return Process.Start(dummy, "60");
		}

		[Fact]
		public void DeleteConfigRemovesCodecInstallerSettings()
		{
			string home = Path.Combine(Path.GetTempPath(), "setupHome" + Guid.NewGuid().ToString("N"));
			string company = Path.Combine(home, ".local/share/BrinoNor");
			using(Process app = Start(Path.Combine(dir, "CodecInstaller.exe"), "", home)) {
				// Polls up to 300 times at 100 ms, about 30 seconds, until a user.config appears.
				for(int i = 0; i < 300 && !(Directory.Exists(company) && Directory.GetFiles(company, "user.config", SearchOption.AllDirectories).Length > 0); i++) Thread.Sleep(100);
				app.Kill();
				app.WaitForExit();
			}
			Assert.Single(Directory.GetDirectories(company));
			Process helper = Helper("-deleteConfig BrinoNor CodecInstaller", home);
			helper.WaitForExit();
			Assert.Equal(0, helper.ExitCode);
			Assert.Empty(Directory.GetDirectories(company));
			// An unknown company must be named in the output and give exit code 255.
			helper = Helper("-deleteConfig Nobody CodecInstaller", home);
			Assert.Contains("Nobody", helper.StandardOutput.ReadToEnd());
			helper.WaitForExit();
			Assert.Equal(255, helper.ExitCode);
			Directory.Delete(home, true);
		}

		[Fact]
		public void EnsureAppIsClosedWaitsUntilTheAppEnds()
		{
			Process app = Dummy();
			Process helper = Helper("-ensureAppIsClosed setupDummy");
			Answer("Return");
			// After the first Return the app is still running, so the helper must still be
			// waiting.
			Assert.False(helper.WaitForExit(1500));
			app.Kill();
			app.WaitForExit();
			Answer("Return");
			Assert.True(helper.WaitForExit(10000));
			Assert.Equal(0, helper.ExitCode);
		}

		[Fact]
		public void EnsureAppIsClosedCancelGivesExitCode1()
		{
			using(Process app = Dummy()) {
				Process helper = Helper("-ensureAppIsClosed setupDummy");
				Answer("Escape");
				Assert.True(helper.WaitForExit(10000));
				Assert.Equal(1, helper.ExitCode);
				app.Kill();
			}
		}

		[Fact]
		public void NgenTakesOnlyTrueOrFalseAsThirdArgument()
		{
			Process helper = Helper("-ngen a.dll maybe");
			// "maybe" is neither true nor false, so the output must name FormatException.
			Assert.Contains("FormatException", helper.StandardOutput.ReadToEnd());
		}
	}
}

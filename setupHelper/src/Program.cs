/*
 * Setup helper for the command line. Main reads a switch from the first argument and an operand
 * from the second. It then runs ngen or regasm from the current runtime's framework folder,
 * deletes per-user config folders, or waits until named processes close. Any exception is printed
 * and sets exit code -1, and a cancelled wait sets exit code 1.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace setupHelper
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();

			// An unknown switch does nothing and leaves exit code 0. For -deleteConfig with only
			// two arguments, reading args[2] throws, so the catch below sets -1.
			if(args.Length > 1) {
				try {
					switch(args[0]) {
					case "-ngen":
						// The optional third argument must parse as a boolean ("true"/"false");
						// other text throws and is reported by the catch below, with exit code -1.
						ngen( Path.GetFileNameWithoutExtension(args[1]), args[1], (args.Length > 2 ? Convert.ToBoolean(args[2]) : false) );
						break;

					case "-unngen":
						unNgen(args[1]);
						break;

					case "-regasm":
						regasmRegister(args[1]);
						break;

					case "-unregasm":
						regasmUnregister(args[1]);
						break;

					case "-deleteConfig":
						deleteConfig(args[1], args[2]);
						break;

					case "-ensureAppIsClosed":
						ensureAppIsClosed(args[1], (args.Length > 2 ? args[2] : null));
						break;
					}
				}
				catch(Exception ex) {
					Console.WriteLine(ex.ToString());
					Environment.ExitCode = -1;
				}
			}
			else {
				MessageBox.Show("no arguments specified");
			}
		}

		static string getNetDir()
		{
			// With runtime version 4.0.30319 and system folder C:\Windows\System32, this yields
			// C:\Windows\Microsoft.NET\Framework\v4.0.30319\.
			return Path.GetDirectoryName(System.Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"\Microsoft.NET\Framework\v" + Environment.Version.ToString(3) + @"\";
		}

		static void ensureAppIsClosed(string appName, string message)
		{
			Process[] processes;

			if(message == null) {
				message = "One or more instances of " + appName + " are running.\r\nClose " + appName + " to continue the setup and select 'Retry', or select 'Cancel' to abort.";
			}

			// The list is fetched again after each Retry, so the loop ends only when no process
			// with that name remains or Cancel is chosen.
			do {
				processes = Process.GetProcessesByName(appName);
				if(processes.Length > 0) {
					if(DialogResult.Cancel == MessageBox.Show(message, "Setup", MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation)) {
						Environment.ExitCode = 1;
						return;
					}
				}
			} while(processes.Length > 0);
		}

		static void ngen(string appname, string path, bool queue)
		{
			// Any existing native image is removed by assembly name, the file name without
			// extension, before the new one is installed.
			unNgen(appname);
			if(queue) {
				launchProcessAndWait(getNetDir() + "ngen.exe", "install \"" + path + "\" /nologo /queue", true);
			}
			else {
				launchProcessAndWait(getNetDir() + "ngen.exe", "install \"" + path + "\" /nologo", true);
			}
		}

		static void unNgen(string appname)
		{
			launchProcessAndWait(getNetDir() + "ngen.exe", "uninstall \"" + appname + "\" /nologo", true);
		}

		static void regasmRegister(string dll)
		{
			launchProcessAndWait(getNetDir() + "regasm.exe", '\"' + dll + '\"' + " /codebase", true);
		}

		static void regasmUnregister(string dll)
		{
			launchProcessAndWait(getNetDir() + "regasm.exe", '\"' + dll + '\"' + " /unregister", true);
		}

		static void launchProcessAndWait(string filename, string arguments, bool hidden)
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo(filename, arguments);
			if(hidden) {
				processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			}

			Process p = Process.Start(processStartInfo);
			// The loop polls every 200 ms and never reads the tool's exit code, so an ngen or
			// regasm failure leaves this program's exit code unchanged.
			while(!p.HasExited) {
				System.Threading.Thread.Sleep(200);
			}
		}

		static void deleteConfig(string company, string appFileName)
		{
			string[] configFolders;

			try {
				// For example, appFileName "App.exe" matches every folder under
				// LocalApplicationData\company whose name starts with "App.exe". A missing company
				// folder throws and sets -1.
				configFolders = Directory.GetDirectories(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + company,
				                                         appFileName + '*');
			}
			catch(Exception exception) {
				Console.WriteLine(exception.Message);
				Environment.ExitCode = -1;
				return;
			}

			foreach(string dir in configFolders) {
				try {
					// An error on one folder is ignored, so the remaining folders are still tried.
					Directory.Delete(dir, true);
				}
				catch {
				}
			}
		}
	}
}

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace BrinoNor.Utils
{
	/// <summary>
	/// Opens addresses and tells whether a network is up.
	/// </summary>
	public static class Internet
	{
		/// <summary>
		/// Opens the address, or the document, with the system's default program; a failure is
		/// shown to the user.
		/// </summary>
		public static void OpenUrl(string url)
		{
			try
			{
				Process.Start(url);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + url, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Whether a network connection is up; defaultValue is returned when that can't be read.
		/// </summary>
		public static bool GetIsNetworkAvailable(bool defaultValue)
		{
			try
			{
				return NetworkInterface.GetIsNetworkAvailable();
			}
			catch
			{
				return defaultValue;
			}
		}
	}

	/// <summary>
	/// User Account Control helpers. Elevation exists only on Windows Vista and later: elsewhere it
	/// is never required and no Windows call is reached.
	/// </summary>
	public static class VistaSecurity
	{
		private const int BCM_SETSHIELD = 0x160C;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		public static bool IsVistaOrHigher()
		{
			return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
		}

		/// <summary>
		/// True on Vista or later when the process does not run as an administrator.
		/// </summary>
		public static bool IsElevationRequired()
		{
			if(!IsVistaOrHigher())
				return false;
			using(WindowsIdentity identity = WindowsIdentity.GetCurrent())
				return !new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// Starts this program again, elevated, with the given arguments and waits for it. True if it
		/// ran and ended with exit code 0; false if the user refused the elevation or it failed.
		/// </summary>
		public static bool StartElevated(string arguments)
		{
			ProcessStartInfo psi = new ProcessStartInfo(Application.ExecutablePath, arguments);
			psi.UseShellExecute = true;
			psi.Verb = "runas";
			try
			{
				using(Process p = Process.Start(psi))
				{
					p.WaitForExit();
					return p.ExitCode == 0;
				}
			}
			catch(Win32Exception)
			{
				return false;
			}
		}

		public static void AddShieldToButtonIfRequired(Button button)
		{
			if(!IsElevationRequired())
				return;
			button.FlatStyle = FlatStyle.System;
			SendMessage(button.Handle, BCM_SETSHIELD, IntPtr.Zero, new IntPtr(1));
		}
	}

	public static class Misc
	{
		/// <summary>
		/// Puts the text on the clipboard; true on success, otherwise the error is shown.
		/// </summary>
		public static bool SetClipboardText(string text)
		{
			try
			{
				Clipboard.SetText(text);
				return true;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}
	}
}

/*
 * Activates a Windows activation context for the life of an instance. The context is built from
 * XPThemes.manifest in the runtime's directory and kept in static fields. The constructor
 * activates it only when enable is true, the platform is Windows NT and themes are present, and it
 * stores the returned cookie. Dispose, or the finalizer, deactivates the context with that cookie.
 * When the manifest is missing or creation fails, an instance does nothing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SplitFile
{
	/// <summary>
	/// Turns on the visual styles of Windows' common controls for the scope of a using block, by
	/// activating an activation context built from the shell's manifest. Elsewhere, or without
	/// themes, it does nothing.
	/// </summary>
	public class EnableThemingInScope : IDisposable
	{
		/// <summary>
		/// Zero means there is nothing to deactivate; it stays zero when activation was skipped or
		/// failed.
		/// </summary>
		private IntPtr cookie;
		private static ACTCTX enableThemingActivationContext;
		private static IntPtr hActCtx;
		private static bool contextCreationSucceeded;

		public EnableThemingInScope(bool enable)
		{
			cookie = IntPtr.Zero;
			if(enable && Environment.OSVersion.Platform == PlatformID.Win32NT && OSFeature.Feature.IsPresent(OSFeature.Themes))
			{
				if(EnsureActivateContextCreated())
				{
					if(!ActivateActCtx(hActCtx, out cookie))
						cookie = IntPtr.Zero;
				}
			}
		}

		~EnableThemingInScope()
		{
			Dispose(false);
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(cookie != IntPtr.Zero)
			{
				// If deactivation fails, the cookie is kept, so a later Dispose call tries again.
				if(DeactivateActCtx(0, cookie))
					cookie = IntPtr.Zero;
			}
		}

		private static bool EnsureActivateContextCreated()
		{
			// The lock makes concurrent first constructions create the context once. After a
			// failure, each later construction tries again.
			lock(typeof(EnableThemingInScope))
			{
				if(!contextCreationSucceeded)
				{
					// The shell's manifest asks for version 6 of the common controls.
					string assemblyLoc = typeof(object).Assembly.Location;
					string manifestLoc = assemblyLoc == null ? null : Path.Combine(Path.GetDirectoryName(assemblyLoc), "XPThemes.manifest");
					string installDir = assemblyLoc == null ? null : Path.GetDirectoryName(assemblyLoc);
					if(manifestLoc != null && installDir != null && File.Exists(manifestLoc))
					{
						enableThemingActivationContext = new ACTCTX();
						// cbSize must hold the marshalled size of the struct for CreateActCtx to
						// accept it.
						enableThemingActivationContext.cbSize = Marshal.SizeOf(typeof(ACTCTX));
						enableThemingActivationContext.lpSource = manifestLoc;
						enableThemingActivationContext.lpAssemblyDirectory = installDir;
						enableThemingActivationContext.dwFlags = ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID;
						hActCtx = CreateActCtx(ref enableThemingActivationContext);
						// CreateActCtx reports failure with INVALID_HANDLE_VALUE, the handle -1.
						contextCreationSucceeded = (hActCtx != new IntPtr(-1));
					}
				}
				return contextCreationSucceeded;
			}
		}

		[DllImport("Kernel32.dll")]
		private static extern IntPtr CreateActCtx(ref ACTCTX actctx);
		[DllImport("Kernel32.dll")]
		private static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);
		[DllImport("Kernel32.dll")]
		private static extern bool DeactivateActCtx(uint dwFlags, IntPtr lpCookie);

		private const int ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID = 0x004;

		private struct ACTCTX
		{
			public int cbSize;
			public uint dwFlags;
			public string lpSource;
			public ushort wProcessorArchitecture;
			public ushort wLangId;
			public string lpAssemblyDirectory;
			public string lpResourceName;
			public string lpApplicationName;
		}
	}
}

// Stand-in for DirectShowLib's DsError, DsToString and DsUtils helpers. GetErrorText stands in for
// quartz.dll's AMGetErrorText: the DirectShow (and system) texts of the HRESULTs this stand-in returns.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	/// <summary>The HRESULTs the stand-in returns.</summary>
	internal static class HR
	{
		internal const int S_OK = 0, S_FALSE = 1;
		internal const int E_NOINTERFACE = unchecked((int)0x80004002);
		internal const int E_INVALIDARG = unchecked((int)0x80070057);
		internal const int FILE_NOT_FOUND = unchecked((int)0x80070002);
		internal const int ACCESS_DENIED = unchecked((int)0x80070005);
		internal const int MOD_NOT_FOUND = unchecked((int)0x8007007E);
		internal const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
		internal const int VFW_E_INVALIDMEDIATYPE = unchecked((int)0x80040200);
		internal const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
		internal const int VFW_E_CANNOT_RENDER = unchecked((int)0x80040218);
		internal const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022F);
		internal const int VFW_S_PARTIAL_RENDER = 0x00040242;
		internal const int VFW_E_UNSUPPORTED_STREAM = unchecked((int)0x80040265);
	}

	public static class DsError
	{
		public static string GetErrorText(int hr)
		{
			switch (hr)
			{
			case HR.S_OK: return "The operation completed successfully.";
			case HR.E_NOINTERFACE: return "No such interface supported";
			case HR.E_INVALIDARG: return "The parameter is incorrect.";
			case HR.FILE_NOT_FOUND: return "The system cannot find the file specified.";
			case HR.ACCESS_DENIED: return "Access is denied.";
			case HR.MOD_NOT_FOUND: return "The specified module could not be found.";
			case HR.REGDB_E_CLASSNOTREG: return "Class not registered";
			case HR.VFW_E_INVALIDMEDIATYPE: return "The specified media type is invalid.";
			case HR.VFW_E_NOT_FOUND: return "An object or name was not found.";
			case HR.VFW_E_CANNOT_RENDER: return "No combination of filters could be found to render the stream.";
			case HR.VFW_E_INVALID_FILE_FORMAT: return "The file format is invalid.";
			case HR.VFW_S_PARTIAL_RENDER: return "Some of the streams in this movie are in an unsupported format.";
			case HR.VFW_E_UNSUPPORTED_STREAM: return "Cannot play back the file. The format is not supported.";
			// An unknown code gets this text in the stub; DirectShowLib's GetErrorText asks
			// AMGetErrorText and gives null when no text is found.
			default: return "Unknown error 0x" + hr.ToString("X8") + ".";
			}
		}

		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
			{
				// The stub therefore always throws COMException. DirectShowLib falls back to
				// Marshal.ThrowExceptionForHR when no text is found, and that can throw other
				// exception types.
				throw new COMException(GetErrorText(hr), hr);
			}
		}
	}

	public static class DsToString
	{
		static readonly byte[] fourCCTail = FourCCGuid(0).ToByteArray();

		/// <summary>The GUID XXXXXXXX-0000-0010-8000-00AA00389B71 built from a FourCC or a WAVE format tag.</summary>
		internal static Guid FourCCGuid(int data1)
		{
			return new Guid(data1, 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71);
		}

		public static string MediaSubTypeToString(Guid guid)
		{
			byte[] b = guid.ToByteArray();
			for (int i = 4; i < 16; i++)
			{
				if (b[i] != fourCCTail[i])
				{
					return guid.ToString();
				}
			}
			return new string(new char[] { (char)b[0], (char)b[1], (char)b[2], (char)b[3] });
		}
	}

	public static class DsUtils
	{
		public static void FreeAMMediaType(AMMediaType mediaType)
		{
			if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(mediaType.formatPtr);
				mediaType.formatPtr = IntPtr.Zero;
				mediaType.formatSize = 0;
			}
		}
	}
}

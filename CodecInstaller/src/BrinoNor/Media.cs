/*
 * Holds DirectShow's major media type GUIDs as read-only fields. Also wraps moniker binding in
 * managed code, so a COMException becomes a returned HRESULT instead of escaping to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BrinoNor.Media
{
	/// <summary>
	/// DirectShow major media types.
	/// </summary>
	public static class MayorTypes
	{
		public static readonly Guid MEDIATYPE_Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
		public static readonly Guid MEDIATYPE_Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
		public static readonly Guid MEDIATYPE_Text = new Guid("73747874-0000-0010-8000-00AA00389B71");
		public static readonly Guid MEDIATYPE_Midi = new Guid("7364696D-0000-0010-8000-00AA00389B71");
		public static readonly Guid MEDIATYPE_Timecode = new Guid("0482DEE3-7817-11CF-8A03-00AA006ECB65");
		public static readonly Guid MEDIATYPE_AUXLine21Data = new Guid("670AEA80-3A82-11D0-B79B-00AA003767A7");
		public static readonly Guid MEDIATYPE_LMRT = new Guid("74726C6D-0000-0010-8000-00AA00389B71");
		public static readonly Guid MEDIATYPE_URL_STREAM = new Guid("736C7275-0000-0010-8000-00AA00389B71");
		public static readonly Guid MEDIATYPE_VBI = new Guid("F72A76E1-EB0A-11D0-ACE4-0000C0CC16BA");
	}

	public static class UnsafeNativeMethods
	{
		/// <summary>
		/// Binds the moniker to the object that implements the asked interface, as ole32's
		/// BindMoniker does, and returns the HRESULT.
		/// </summary>
		public static int BindMoniker(IMoniker pmk, uint grfOpt, ref Guid iidResult, out object ppvResult)
		{
			// ppvResult has to be assigned on every path, and null is what the caller gets when
			// binding throws.
			ppvResult = null;
			try
			{
				// The bind context and the left moniker are both passed as null.
				pmk.BindToObject(null, null, ref iidResult, out ppvResult);
				// 0 is S_OK, so success and failure both come back as an int for the caller to
				// test.
				return 0;
			}
			catch(COMException ex)
			{
				// The exception's HRESULT stands in for the throw, as the native function would
				// report it.
				return ex.ErrorCode;
			}
		}
	}
}

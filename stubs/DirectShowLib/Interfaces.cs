// Stand-in for DirectShowLib's interface and structure declarations (the Windows DirectShow COM
// interfaces): only the types and members CodecInstaller calls, with DirectShowLib's signatures.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	public enum Merit
	{
		Preferred = 0x800000,
		Normal = 0x600000,
		Unlikely = 0x400000,
		DoNotUse = 0x200000,
		SwCompressor = 0x100000,
		HwCompressor = 0x100050
	}

	/// <summary>REGPINMEDIUM; only passed as null.</summary>
	public class RegPinMedium { }

	/// <summary>DirectShowLib's Guid wrapper; only passed as null.</summary>
	public class DsGuid { }

	public interface IFilterMapper2
	{
		int EnumMatchingFilters(out IEnumMoniker ppEnum, int dwFlags, bool bExactMatch, Merit dwMerit,
			bool bInputNeeded, int cInputTypes, Guid[] pInputTypes, RegPinMedium pMedIn, DsGuid pPinCategoryIn,
			bool bRender, bool bOutputNeeded, int cOutputTypes, Guid[] pOutputTypes, RegPinMedium pMedOut, DsGuid pPinCategoryOut);
	}

	public interface IErrorLog { }

	public interface IPropertyBag
	{
		int Read(string pszPropName, out object pVar, IErrorLog pErrorLog);
	}

	public interface IPersist
	{
		int GetClassID(out Guid pClassID);
	}

	public struct FilterInfo
	{
		public string achName;
		public IFilterGraph pGraph;
	}

	public interface IBaseFilter : IPersist
	{
		int EnumPins(out IEnumPins ppEnum);
		int QueryFilterInfo(out FilterInfo pInfo);
	}

	public interface IPin
	{
		int EnumMediaTypes(out IEnumMediaTypes ppEnum);
	}

	public interface IEnumFilters
	{
		int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched);
	}

	public interface IEnumPins
	{
		int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
	}

	public interface IEnumMediaTypes
	{
		int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
	}

	public interface IFilterGraph { }

	public interface IGraphBuilder : IFilterGraph
	{
		int EnumFilters(out IEnumFilters ppEnum);
	}

	public interface IMediaControl
	{
		int RenderFile(string strFilename);
	}

	/// <summary>
	/// DirectShowLib's AMMediaType also has fixedSizeSamples, temporalCompression, sampleSize,
	/// formatType and unkPtr. This one has only the type pair and the format block, so its
	/// sequential layout does not match AM_MEDIA_TYPE.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class AMMediaType
	{
		public Guid majorType;
		public Guid subType;
		public int formatSize;
		public IntPtr formatPtr;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class DsRect
	{
		public int left, top, right, bottom;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	public class BitmapInfoHeader
	{
		public int Size;
		public int Width;
		public int Height;
		public short Planes;
		public short BitCount;
		public int Compression;
		public int ImageSize;
		public int XPelsPerMeter;
		public int YPelsPerMeter;
		public int ClrUsed;
		public int ClrImportant;
	}

	/// <summary>VIDEOINFOHEADER, the format block of a video media type.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		public DsRect SrcRect = new DsRect();
		public DsRect TargetRect = new DsRect();
		public int BitRate;
		public int BitErrorRate;
		public long AvgTimePerFrame;
		public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
	}

	public static class MediaType
	{
		public static readonly Guid Video = DsToString.FourCCGuid(0x73646976); // 'vids'
		public static readonly Guid Audio = DsToString.FourCCGuid(0x73647561); // 'auds'
	}
}

// Temporary declarations so that the program compiles until the DirectShow stand-in lands.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	public enum Merit { None = 0, DoNotUse = 0x200000, Unlikely = 0x400000, Normal = 0x600000, Preferred = 0x800000 }
	public class RegPinMedium { }
	public class DsGuid { }
	public interface IErrorLog { }
	public interface IPropertyBag { int Read(string propName, out object pVar, IErrorLog pErrorLog); }
	public interface IPersist { int GetClassID(out Guid pClassID); }
	public interface IFilterMapper2
	{
		int EnumMatchingFilters(out IEnumMoniker ppEnum, int dwFlags, bool bExactMatch, Merit dwMerit, bool bInputNeeded, int cInputTypes, Guid[] pInputTypes, RegPinMedium pMedIn, DsGuid pPinCategoryIn, bool bRender, bool bOutputNeeded, int cOutputTypes, Guid[] pOutputTypes, RegPinMedium pMedOut, DsGuid pPinCategoryOut);
	}
	public class FilterMapper2 { }
	public static class DsError { public static string GetErrorText(int hr) { return null; } }
	public static class DsToString { public static string MediaSubTypeToString(Guid g) { return null; } }
	public class AMMediaType { public Guid majorType; public Guid subType; }
	public struct FilterInfo { public string achName; }
	public interface IEnumMediaTypes { int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched); }
	public interface IPin { int EnumMediaTypes(out IEnumMediaTypes ppEnum); }
	public interface IEnumPins { int Next(int cPins, IPin[] ppPins, IntPtr pcFetched); }
	public interface IBaseFilter : IPersist { int QueryFilterInfo(out FilterInfo pInfo); int EnumPins(out IEnumPins ppEnum); }
	public interface IEnumFilters { int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched); }
	public interface IGraphBuilder { int EnumFilters(out IEnumFilters ppEnum); }
	public interface IMediaControl { int RenderFile(string strFilename); }
	public class FilterGraph { }
}

// Stand-in for DirectShow's filter mapper (CLSID_FilterMapper2) and the device monikers it hands
// out: it matches the filters registered in the DirectShow filter category of the registry, and a
// moniker binds to a managed filter object carrying the pins of the filter's registration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace DirectShowLib
{
	public class FilterMapper2 : IFilterMapper2
	{
		/// <summary>
		/// This stub ignores dwFlags, bExactMatch, bRender, both mediums and both pin categories,
		/// which the system filter mapper takes into account. It checks only the merit floor,
		/// whether a pin of each direction is needed, and the listed major/sub type pairs.
		/// </summary>
		public int EnumMatchingFilters(out IEnumMoniker ppEnum, int dwFlags, bool bExactMatch, Merit dwMerit,
			bool bInputNeeded, int cInputTypes, Guid[] pInputTypes, RegPinMedium pMedIn, DsGuid pPinCategoryIn,
			bool bRender, bool bOutputNeeded, int cOutputTypes, Guid[] pOutputTypes, RegPinMedium pMedOut, DsGuid pPinCategoryOut)
		{
			var found = new List<KeyValuePair<uint, FilterMoniker>>();
			using (RegistryKey instances = Registry.ClassesRoot.OpenSubKey(FilterData.InstanceKey))
			{
				foreach (string name in instances == null ? new string[0] : instances.GetSubKeyNames())
				{
					using (RegistryKey k = instances.OpenSubKey(name))
					{
						FilterData data = FilterData.FromBytes(k.GetValue("FilterData") as byte[]);
						Guid clsid;
						if (data == null || !Guid.TryParse(k.GetValue("CLSID") as string ?? name, out clsid)
							|| data.Merit < (uint)dwMerit
							|| !HasPin(data, false, bInputNeeded, cInputTypes, pInputTypes)
							|| !HasPin(data, true, bOutputNeeded, cOutputTypes, pOutputTypes))
						{
							continue;
						}
						found.Add(new KeyValuePair<uint, FilterMoniker>(data.Merit, new FilterMoniker(clsid, FilterData.InstanceKey + "\\" + name)));
					}
				}
			}
			ppEnum = new MonikerEnum(found.OrderByDescending(f => f.Key).Select(f => (IMoniker)f.Value).ToArray());
			return HR.S_OK;
		}

		/// <summary>A pin of the direction when one is needed, and one accepting a listed type when types are listed.</summary>
		static bool HasPin(FilterData data, bool output, bool needed, int count, Guid[] types)
		{
			var pins = data.Pins.Where(p => p.Output == output).ToList();
			if (needed && pins.Count == 0) return false;
			if (count <= 0) return true;
			return pins.Any(p => Enumerable.Range(0, count).Any(i => p.Accepts(types[2 * i], types[2 * i + 1])));
		}
	}

	/// <summary>A device moniker of one registered filter; also its property bag.</summary>
	internal class FilterMoniker : IMoniker, IPropertyBag
	{
		static readonly Guid[] filterIids =
		{
			new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), // IBaseFilter
			new Guid("0000010c-0000-0000-C000-000000000046"), // IPersist
			new Guid("00000000-0000-0000-C000-000000000046")  // IUnknown
		};

		readonly Guid clsid;
		readonly string key;

		internal FilterMoniker(Guid clsid, string key)
		{
			this.clsid = clsid;
			this.key = key;
		}

		public int Read(string pszPropName, out object pVar, IErrorLog pErrorLog)
		{
			using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(key))
			{
				pVar = k == null ? null : k.GetValue(pszPropName);
			}
			return pVar == null ? HR.FILE_NOT_FOUND : HR.S_OK;
		}

		/// <summary>Creates the filter as COM would: its class must be registered and its server file present.</summary>
		public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult)
		{
			// A real device moniker loads the filter's module and creates its COM object. This
			// stub only checks that the registered server file exists, then builds a managed
			// Filter from the pins in the registration.
			object name, data;
			Read("FriendlyName", out name, null);
			Read("FilterData", out data, null);
			FilterData registration = FilterData.FromBytes(data as byte[]);
			int hr = HR.S_OK;
			using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + clsid + @"}\InprocServer32"))
			{
				string path = server == null ? null : server.GetValue(null) as string;
				if (path == null) hr = HR.REGDB_E_CLASSNOTREG;
				else if (!File.Exists(path)) hr = HR.MOD_NOT_FOUND;
				else if (!filterIids.Contains(riidResult)) hr = HR.E_NOINTERFACE;
				else if (registration == null) hr = HR.VFW_E_NOT_FOUND;
			}
			if (hr != HR.S_OK)
			{
				throw new COMException(DsError.GetErrorText(hr), hr);
			}
			ppvResult = new Filter(clsid, name as string ?? "", registration.Pins);
		}

		/// <summary>
		/// These moniker members throw NotImplementedException, whereas a system device moniker
		/// implements them.
		/// </summary>
		public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) => throw new NotImplementedException();
		public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) => throw new NotImplementedException();
		public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw new NotImplementedException();
		public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw new NotImplementedException();
		public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => throw new NotImplementedException();
		public void GetClassID(out Guid pClassID) => throw new NotImplementedException();
		public void GetSizeMax(out long pcbSize) => throw new NotImplementedException();
		public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out System.Runtime.InteropServices.ComTypes.FILETIME pFileTime) => throw new NotImplementedException();
		public void Hash(out int pdwHash) => throw new NotImplementedException();
		public void Inverse(out IMoniker ppmk) => throw new NotImplementedException();
		public int IsDirty() => throw new NotImplementedException();
		public int IsEqual(IMoniker pmkOtherMoniker) => throw new NotImplementedException();
		public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => throw new NotImplementedException();
		public int IsSystemMoniker(out int pdwMksys) => throw new NotImplementedException();
		public void Load(IStream pStm) => throw new NotImplementedException();
		public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw new NotImplementedException();
		public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => throw new NotImplementedException();
		public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw new NotImplementedException();
		public void Save(IStream pStm, bool fClearDirty) => throw new NotImplementedException();
	}

	/// <summary>A filter: a class id, a name and pins with their media types.</summary>
	internal class Filter : IBaseFilter
	{
		internal readonly Guid Clsid;
		internal string Name;
		internal IFilterGraph Graph;
		readonly IPin[] pins;

		internal Filter(Guid clsid, string name, IEnumerable<PinData> pins)
		{
			Clsid = clsid;
			Name = name;
			this.pins = pins.Select(p => (IPin)new Pin(p)).ToArray();
		}

		public int GetClassID(out Guid pClassID) { pClassID = Clsid; return HR.S_OK; }
		public int QueryFilterInfo(out FilterInfo pInfo) { pInfo = new FilterInfo { achName = Name, pGraph = Graph }; return HR.S_OK; }
		public int EnumPins(out IEnumPins ppEnum) { ppEnum = new PinEnum(pins); return HR.S_OK; }
	}

	internal class Pin : IPin
	{
		readonly PinData data;

		internal Pin(PinData data) { this.data = data; }

		public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
		{
			ppEnum = new MediaTypeEnum(data.Types.Select(t => new AMMediaType { majorType = t[0], subType = t[1] }).ToArray());
			return HR.S_OK;
		}
	}

	/// <summary>The Next of the DirectShow enumerators: S_OK when all asked for were fetched, else S_FALSE.</summary>
	internal class ListEnum<T>
	{
		readonly T[] items;
		int next;

		internal ListEnum(T[] items) { this.items = items; }

		public int Next(int count, T[] into, IntPtr fetched)
		{
			int n = 0;
			for (; n < count && n < into.Length && next < items.Length; n++) into[n] = items[next++];
			if (fetched != IntPtr.Zero) Marshal.WriteInt32(fetched, n);
			return n == count ? HR.S_OK : HR.S_FALSE;
		}
	}

	internal class FilterEnum : ListEnum<IBaseFilter>, IEnumFilters { internal FilterEnum(IBaseFilter[] f) : base(f) { } }
	internal class PinEnum : ListEnum<IPin>, IEnumPins { internal PinEnum(IPin[] p) : base(p) { } }
	internal class MediaTypeEnum : ListEnum<AMMediaType>, IEnumMediaTypes { internal MediaTypeEnum(AMMediaType[] t) : base(t) { } }

	internal class MonikerEnum : ListEnum<IMoniker>, IEnumMoniker
	{
		internal MonikerEnum(IMoniker[] m) : base(m) { }

		/// <summary>
		/// Clone, Reset and Skip throw here, unlike a real IEnumMoniker, so the list can only be
		/// walked once through Next.
		/// </summary>
		public void Clone(out IEnumMoniker ppenum) => throw new NotImplementedException();
		public void Reset() => throw new NotImplementedException();
		public int Skip(int celt) => throw new NotImplementedException();
	}
}

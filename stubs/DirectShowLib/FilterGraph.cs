// Stand-in for DirectShow's filter graph manager (CLSID_FilterGraph). RenderFile adds a source
// filter for the file and, for each stream the file's headers declare, the registered filter of
// highest merit whose input pin accepts the stream's media type (no data is decoded).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	public class FilterGraph : IGraphBuilder, IMediaControl
	{
		static readonly Guid CLSID_AsyncReader = new Guid("e436ebb5-524f-11ce-9f53-0020af0ba770");
		static readonly Guid IID_IBaseFilter = new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770");

		readonly List<Filter> filters = new List<Filter>();

		public int EnumFilters(out IEnumFilters ppEnum)
		{
			ppEnum = new FilterEnum(filters.ToArray());
			return HR.S_OK;
		}

		public int RenderFile(string strFilename)
		{
			List<StreamInfo> streams;
			int hr = MediaFile.Read(strFilename, out streams);
			if (hr != HR.S_OK)
			{
				return hr;
			}
			Add(new Filter(CLSID_AsyncReader, strFilename, streams.Select(s => new PinData { Output = true, Types = { new[] { s.Major, s.Sub } } })));
			int rendered = streams.Count(s => AddDecoder(s.Major, s.Sub));
			return rendered == streams.Count ? HR.S_OK : rendered > 0 ? HR.VFW_S_PARTIAL_RENDER : HR.VFW_E_CANNOT_RENDER;
		}

		/// <summary>Intelligent connect: the filters above MERIT_DO_NOT_USE taking the type, highest merit first; the first that loads.</summary>
		bool AddDecoder(Guid major, Guid sub)
		{
			IEnumMoniker monikers;
			new FilterMapper2().EnumMatchingFilters(out monikers, 0, false, Merit.DoNotUse + 1, true, 1, new[] { major, sub },
				null, null, false, false, 0, null, null, null);
			var one = new IMoniker[1];
			while (monikers.Next(1, one, IntPtr.Zero) == HR.S_OK)
			{
				Guid iid = IID_IBaseFilter;
				object filter;
				try
				{
					one[0].BindToObject(null, null, ref iid, out filter);
				}
				catch (COMException)
				{
					continue;
				}
				Add((Filter)filter);
				return true;
			}
			return false;
		}

		/// <summary>Names in a graph are unique: a second instance gets " 0001" and so on.</summary>
		void Add(Filter f)
		{
			string name = f.Name;
			for (int n = 1; filters.Any(x => x.Name == f.Name); n++)
			{
				f.Name = name + " " + n.ToString("0000");
			}
			f.Graph = this;
			filters.Add(f);
		}
	}
}

// Stand-in for DirectShow's filter store: a filter's REGFILTER2 registration ("FilterData", version 2)
// written to and read from HKCR\CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance\{clsid}, as
// IFilterMapper2::RegisterFilter keeps it. regsvr32 (the stand-in) writes it through this class.
//
// Layout, all DWORDs little endian, offsets counted from the start of the data:
//   header   version (2), merit, pin count, reserved (0)
//   each pin "0pi3" (first byte '0' + pin number), flags (8 = output), instances, media type count,
//            medium count (0), pin category offset (0 = none)
//   each type "0ty3" (first byte '0' + type number), reserved (0), major type offset, subtype offset
//   then the GUIDs the offsets point at, 16 bytes each, each stored once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace DirectShowLib
{
	internal class PinData
	{
		internal const int FlagOutput = 8;
		internal bool Output;
		/// <summary>Media types as { major, sub } pairs; Guid.Empty matches any type.</summary>
		internal List<Guid[]> Types = new List<Guid[]>();

		internal bool Accepts(Guid major, Guid sub)
		{
			return Types.Any(t => (t[0] == Guid.Empty || major == Guid.Empty || t[0] == major)
				&& (t[1] == Guid.Empty || sub == Guid.Empty || t[1] == sub));
		}
	}

	internal class FilterData
	{
		internal const string InstanceKey = @"CLSID\{083863F1-70DE-11d0-BD40-00A0C911CE86}\Instance";

		internal uint Merit;
		internal List<PinData> Pins = new List<PinData>();

		internal byte[] ToBytes()
		{
			int size = 16 + Pins.Sum(p => 24 + 16 * p.Types.Count);
			var guids = new List<Guid>();
			Func<Guid, int> offset = g =>
			{
				if (!guids.Contains(g)) guids.Add(g);
				return size + 16 * guids.IndexOf(g);
			};
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(2); w.Write(Merit); w.Write(Pins.Count); w.Write(0);
			for (int i = 0; i < Pins.Count; i++)
			{
				PinData p = Pins[i];
				w.Write(Tag(i, "pi3")); w.Write(p.Output ? PinData.FlagOutput : 0); w.Write(0);
				w.Write(p.Types.Count); w.Write(0); w.Write(0);
				for (int j = 0; j < p.Types.Count; j++)
				{
					w.Write(Tag(j, "ty3")); w.Write(0); w.Write(offset(p.Types[j][0])); w.Write(offset(p.Types[j][1]));
				}
			}
			foreach (Guid g in guids) w.Write(g.ToByteArray());
			return ms.ToArray();
		}

		static byte[] Tag(int n, string rest)
		{
			return new byte[] { (byte)('0' + n % 10), (byte)rest[0], (byte)rest[1], (byte)rest[2] };
		}

		/// <summary>Reads version 2 data; null when it is another version or malformed.</summary>
		internal static FilterData FromBytes(byte[] b)
		{
			try
			{
				Func<int, int> dw = at => BitConverter.ToInt32(b, at);
				Func<int, Guid> guid = at => new Guid(b.Skip(dw(at)).Take(16).ToArray());
				Func<int, string, bool> tag = (at, rest) => b[at + 1] == rest[0] && b[at + 2] == rest[1] && b[at + 3] == rest[2];
				if (dw(0) != 2) return null;
				var data = new FilterData { Merit = (uint)dw(4) };
				int pos = 16;
				for (int i = dw(8); i > 0; i--)
				{
					if (!tag(pos, "pi3")) return null;
					var pin = new PinData { Output = (dw(pos + 4) & PinData.FlagOutput) != 0 };
					int types = dw(pos + 12), mediums = dw(pos + 16);
					pos += 24;
					for (; types > 0; types--, pos += 16)
					{
						if (!tag(pos, "ty3")) return null;
						pin.Types.Add(new Guid[] { guid(pos + 8), guid(pos + 12) });
					}
					pos += 4 * mediums;
					data.Pins.Add(pin);
				}
				return data;
			}
			catch (Exception) { return null; } // out of range or short: not readable
		}

		internal static void Register(Guid clsid, string name, FilterData data)
		{
			using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(InstanceKey + @"\{" + clsid + "}"))
			{
				k.SetValue("FriendlyName", name);
				k.SetValue("CLSID", "{" + clsid.ToString().ToUpperInvariant() + "}");
				k.SetValue("FilterData", data.ToBytes(), RegistryValueKind.Binary);
			}
		}

		internal static void Unregister(Guid clsid)
		{
			Registry.ClassesRoot.DeleteSubKeyTree(InstanceKey + @"\{" + clsid + "}", false);
		}
	}
}

// Stand-in for the parsing done by DirectShow's AVI splitter and WAVE parser: the streams of a RIFF
// AVI file (avih, strh, strf) or WAV file (fmt ) with their media types, frame size, rate and length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DirectShowLib
{
	internal class StreamInfo
	{
		internal Guid Major, Sub;
		internal int Width, Height;
		/// <summary>Frames per second (video streams).</summary>
		internal double Rate;
		internal double Seconds;
	}

	internal static class MediaFile
	{
		/// <summary>S_OK with at least one stream, or the HRESULT DirectShow gives for the file.</summary>
		internal static int Read(string path, out List<StreamInfo> streams)
		{
			streams = new List<StreamInfo>();
			if (!File.Exists(path)) return HR.FILE_NOT_FOUND;
			try
			{
				using (var r = new BinaryReader(File.OpenRead(path)))
				{
					string riff = Id(r);
					r.ReadInt32();
					string form = Id(r);
					if (riff == "RIFF" && form == "AVI ") ReadAvi(r, streams);
					else if (riff == "RIFF" && form == "WAVE") streams.Add(new StreamInfo { Major = MediaType.Audio, Sub = AudioSubtype(Chunk(r, "fmt ")) });
					else return HR.VFW_E_UNSUPPORTED_STREAM;
				}
			}
			catch (UnauthorizedAccessException) { return HR.ACCESS_DENIED; }
			catch (Exception e) when (e is IOException || e is ArgumentException || e is InvalidOperationException)
			{
				return HR.VFW_E_INVALID_FILE_FORMAT;
			}
			return streams.Count > 0 ? HR.S_OK : HR.VFW_E_INVALID_FILE_FORMAT;
		}

		static void ReadAvi(BinaryReader r, List<StreamInfo> streams)
		{
			var hdrl = Chunks(Reader(Chunk(r, "hdrl")), "avih", "strl");
			byte[] avih = hdrl.First(c => c.Key == "avih").Value;
			int usPerFrame = BitConverter.ToInt32(avih, 0);
			foreach (byte[] strl in hdrl.Where(c => c.Key == "strl").Select(c => c.Value))
			{
				var parts = Chunks(Reader(strl), "strh", "strf");
				byte[] strh = parts.First(c => c.Key == "strh").Value, strf = parts.First(c => c.Key == "strf").Value;
				int scale = BitConverter.ToInt32(strh, 20), rate = BitConverter.ToInt32(strh, 24), length = BitConverter.ToInt32(strh, 32);
				var s = new StreamInfo { Major = DsToString.FourCCGuid(BitConverter.ToInt32(strh, 0)) };
				if (s.Major == MediaType.Video)
				{
					s.Sub = DsToString.FourCCGuid(BitConverter.ToInt32(strf, 16));
					s.Width = BitConverter.ToInt32(strf, 4);
					s.Height = Math.Abs(BitConverter.ToInt32(strf, 8));
					s.Rate = scale > 0 && rate > 0 ? (double)rate / scale : usPerFrame > 0 ? 1e6 / usPerFrame : 0;
					s.Seconds = s.Rate > 0 ? length / s.Rate : 0;
				}
				else if (s.Major == MediaType.Audio)
				{
					s.Sub = AudioSubtype(strf);
					s.Seconds = rate > 0 ? (double)length * scale / rate : 0;
				}
				streams.Add(s);
			}
		}

		/// <summary>The subtype of a WAVEFORMATEX: its format tag as a GUID, or WAVEFORMATEXTENSIBLE's SubFormat.</summary>
		static Guid AudioSubtype(byte[] wfx)
		{
			int tag = BitConverter.ToUInt16(wfx, 0);
			return tag == 0xFFFE && wfx.Length >= 40 ? new Guid(wfx.Skip(24).Take(16).ToArray()) : DsToString.FourCCGuid(tag);
		}

		static string Id(BinaryReader r)
		{
			return Encoding.ASCII.GetString(r.ReadBytes(4));
		}

		static BinaryReader Reader(byte[] data)
		{
			return new BinaryReader(new MemoryStream(data));
		}

		static byte[] Chunk(BinaryReader r, string id)
		{
			return Chunks(r, id).First().Value;
		}

		/// <summary>The data of the chunks with the given ids (a LIST goes by its list type), the others skipped.</summary>
		static List<KeyValuePair<string, byte[]>> Chunks(BinaryReader r, params string[] ids)
		{
			var found = new List<KeyValuePair<string, byte[]>>();
			Stream s = r.BaseStream;
			while (s.Position + 8 <= s.Length)
			{
				string id = Id(r);
				long size = r.ReadUInt32(), end = s.Position + size;
				if (id == "LIST" && size >= 4) id = Id(r);
				if (ids.Contains(id)) found.Add(new KeyValuePair<string, byte[]>(id, r.ReadBytes((int)(end - s.Position))));
				s.Position = end + (size & 1);
			}
			return found;
		}
	}
}

// Stand-in for the parsing done by DirectShow's AVI splitter, WAVE parser and MPEG-1 splitter: the
// streams of a RIFF AVI file (avih, strh, strf) or WAV file (fmt ), or the video of an MPEG-1/2 program
// or video stream, with their media types, frame size, rate and length.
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
					else if (riff.StartsWith("\0\0\u0001")) ReadMpeg(r.BaseStream, streams);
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

		static readonly Guid Mpeg1Video = new Guid("e436eb81-524f-11ce-9f53-0020af0ba770"), Mpeg2Video = new Guid("e06d8026-db46-11cf-b4d1-00805f6cbbea");
		/// <summary>The frame rates of an MPEG sequence header's frame_rate_code (1 to 8).</summary>
		static readonly double[] mpegRates = { 0, 24000 / 1001.0, 24, 25, 30000 / 1001.0, 30, 50, 60000 / 1001.0, 60 };

		/// <summary>The video of an MPEG-1/2 stream: picture size and frame rate from its first sequence header
		/// (00 00 01 B3), MPEG-2 when a sequence extension (00 00 01 B5) follows, and its length from the
		/// count of picture start codes (00 00 01 00). None without a sequence header.</summary>
		static void ReadMpeg(Stream s, List<StreamInfo> streams)
		{
			var video = new StreamInfo { Major = MediaType.Video, Sub = Mpeg1Video };
			int code = -1, c, pictures = 0;
			bool sequence = false;
			s.Position = 0;
			while ((c = s.ReadByte()) >= 0)
			{
				code = code << 8 | c;
				if (code == 0x1B3 && !sequence)
				{
					byte[] h = new byte[4];
					if (s.Read(h, 0, 4) < 4) break;
					video.Width = h[0] << 4 | h[1] >> 4;
					video.Height = (h[1] & 0xF) << 8 | h[2];
					video.Rate = (h[3] & 0xF) < mpegRates.Length ? mpegRates[h[3] & 0xF] : 0;
					sequence = true;
				}
				else if (code == 0x1B5) video.Sub = Mpeg2Video;
				else if (code == 0x100) pictures++;
			}
			video.Seconds = video.Rate > 0 ? pictures / video.Rate : 0;
			if (sequence) streams.Add(video);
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

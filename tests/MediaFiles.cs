using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
	/// <summary>
	/// Writes small media files for the analysis tests: an AVI (XVID video, MP3 audio, idx1), a WAV,
	/// an MPEG-1 program stream with I and P pictures, an MP3 with a title tag, a file of no known type.
	/// </summary>
	static class MediaFiles
	{
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "analysis-tests");

		static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }
		static byte[] Ints(params int[] v) { return v.SelectMany(BitConverter.GetBytes).ToArray(); }
		static byte[] Cat(IEnumerable<byte[]> parts) { return parts.SelectMany(p => p).ToArray(); }
		static byte[] Cat(params byte[][] parts) { return Cat((IEnumerable<byte[]>) parts); }
		static byte[] Chunk(string id, params byte[][] parts) { byte[] d = Cat(parts); return Cat(Ascii(id), Ints(d.Length), d, new byte[d.Length % 2]); }
		static byte[] List(string type, params byte[][] parts) { return Chunk("LIST", Ascii(type), Cat(parts)); }
		static byte[] Mp3Frame() { byte[] f = new byte[417]; f[0] = 0xFF; f[1] = 0xFB; f[2] = 0x90; f[3] = 0x44; return f; }

		static string Write(string name, byte[] data)
		{
			Directory.CreateDirectory(Folder);
			string path = Path.Combine(Folder, name);
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>
		/// 320x240 at 25 fps, a key frame every 10th, an MP3 frame after each video frame.
		/// </summary>
		public static string Avi(int frames = 30)
		{
			List<byte[]> movi = new List<byte[]>(), idx = new List<byte[]>();
			int offset = 4;
			for (int i = 0; i < frames; i++)
			{
				foreach (byte[] c in new[] { Chunk("00dc", new byte[i % 10 == 0 ? 300 : 60]), Chunk("01wb", Mp3Frame()) })
				{
					idx.Add(Cat(c.Take(4).ToArray(), Ints(c[2] == 'w' || i % 10 == 0 ? 0x10 : 0, offset, c.Length - 8)));
					movi.Add(c);
					offset += c.Length;
				}
			}
			return Write("clip.avi", Chunk("RIFF", Ascii("AVI "),
				List("hdrl", Chunk("avih", Ints(40000, 20000, 0, 0x10, frames, 0, 2, 0, 320, 240, 0, 0, 0, 0)),
					List("strl", Chunk("strh", Ascii("vidsXVID"), Ints(0, 0, 0, 1, 25, 0, frames, 0, -1, 0, 0, 0)),
						Chunk("strf", Ints(40, 320, 240, 1 | 24 << 16), Ascii("XVID"), Ints(230400, 0, 0, 0, 0))),
					List("strl", Chunk("strh", Ascii("auds"), Ints(0, 0, 0, 0, 1, 16000, 0, frames * 417, 0, -1, 1, 0, 0)),
						Chunk("strf", Ints(0x55 | 2 << 16, 44100, 16000, 1, 12 | 1 << 16, 2, 417 | 1 << 16), BitConverter.GetBytes((short) 1393)))),
				List("movi", Cat(movi)), Chunk("idx1", Cat(idx))));
		}

		/// <summary>
		/// 8 kHz 16-bit mono; tagged, with a LIST INFO chunk naming its title.
		/// </summary>
		public static string Wav(bool tagged = false)
		{
			byte[] info = tagged ? List("INFO", Chunk("INAM", Ascii("Tone\0"))) : new byte[0];
			return Write(tagged ? "tagged.wav" : "tone.wav", Chunk("RIFF", Ascii("WAVE"), Chunk("fmt ", Ints(1 | 1 << 16, 8000, 16000, 2 | 16 << 16)), info, Chunk("data", new byte[16000])));
		}

		/// <summary>
		/// An MPEG-1 program stream: one video packet with a 320x240 25 fps sequence, an I picture
		/// every 10th, P pictures between, each slice holding the legal run 00 xx 00 01 00.
		/// </summary>
		public static string Mpeg(int pictures = 30)
		{
			List<byte[]> es = new List<byte[]> { new byte[] { 0, 0, 1, 0xB3, 0x14, 0x00, 0xF0, 0x13, 0xFF, 0xFF, 0xE0, 0x18, 0, 0, 1, 0xB8, 0, 8, 0, 0 } };
			for (int i = 0; i < pictures; i++)
			{
				int type = i % 10 == 0 ? 1 : 2;
				es.Add(new byte[] { 0, 0, 1, 0, (byte) (i >> 2), (byte) ((i & 3) << 6 | type << 3), 0x12, 0x34, 0, 0, 1, 1 });
				es.Add(Enumerable.Repeat((byte) 0x55, 40).Concat(new byte[] { 0, 0x12, 0, 1, 0, 0x55 }).ToArray());
			}
			byte[] video = Cat(es);
			byte[] pack = { 0, 0, 1, 0xBA, 0x21, 0, 1, 0, 1, 0x80, 0x1B, 0x83 };
			return Write("movie.mpg", Cat(pack, new byte[] { 0, 0, 1, 0xE0, (byte) ((video.Length + 1) >> 8), (byte) (video.Length + 1), 0x0F }, video, new byte[] { 0, 0, 1, 0xB9 }));
		}

		public static string Mp3()
		{
			string path = Write("song.mp3", Cat(Enumerable.Repeat(0, 40).Select(i => Mp3Frame())));
			using (TagLib.File f = TagLib.File.Create(path))
			{
				f.Tag.Title = "Test Song";
				f.Tag.Publisher = "Test Label";
				f.Save();
			}
			return path;
		}

		public static string Unknown() { return Write("notes.dat", Ascii("nothing to see here")); }
	}
}

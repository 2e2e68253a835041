// Stand-in for Windows' regsvr32.exe: "regsvr32 [/u] [/s] <file>" registers (or with /u removes) the
// DirectShow filters a filter "DLL" would register. Here such a file is text that declares them
// (samples/ has some):
//   ; a comment
//   [filter]                    one section per filter; a file may declare several
//   name = Friendly Name
//   clsid = {00000000-0000-0000-0000-000000000000}
//   merit = 0x00600000          hex with 0x, else decimal
//   pin = in vids:XVID vids:xvid
//                               in or out, then media types major[:sub] (no sub: any); each part a
//                               GUID, a FourCC (vids, auds, XVID), a WAVE format tag (0x55) or * (any)
// Registering writes HKLM\SOFTWARE\Classes\CLSID\{clsid} and HKCR\CLSID\{clsid} (default value the
// name, InprocServer32 the file's full path) and the DirectShow filter entry with its FilterData.
// Exit codes as regsvr32's: 0 ok, 1 bad arguments, 3 the module failed to load (missing or unreadable),
// 4 no entry point (not a filter declaration), 5 the register call failed. /s prints only errors, to stderr.
// It compiles in DirectShowLib's FilterData.cs rather than loading DirectShowLib.dll, so that it runs
// from wherever it is started (Mono looks for a started program's assemblies in the working folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DirectShowLib;
using Microsoft.Win32;

namespace Regsvr32
{
	static class Program
	{
		class Declared
		{
			internal string Name;
			internal Guid Clsid;
			internal FilterData Data = new FilterData();
		}

		static int Main(string[] args)
		{
			bool unregister = false, silent = false;
			string file = null;
			foreach (string a in args)
			{
				string sw = a.ToLowerInvariant();
				if (sw == "/u" || sw == "-u") unregister = true;
				else if (sw == "/s" || sw == "-s") silent = true;
				else if (file == null && !(a.Length == 2 && (a[0] == '/' || a[0] == '-'))) file = a;
				else return Fail(1, "Usage: regsvr32 [/u] [/s] <file>");
			}
			if (file == null) return Fail(1, "Usage: regsvr32 [/u] [/s] <file>");
			string entry = unregister ? "DllUnregisterServer" : "DllRegisterServer";

			string path, text;
			try
			{
				path = Resolve(file);
				text = File.ReadAllText(path);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
			{
				return Fail(3, string.Format("The module \"{0}\" failed to load.\n{1}", file, e.Message));
			}
			if (text.Contains('\0') || !Regex.IsMatch(text, @"^\s*\[filter\]\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
			{
				return Fail(4, string.Format("The module \"{0}\" was loaded but the entry-point {1} was not found.", file, entry));
			}
			try
			{
				foreach (Declared f in Parse(text))
				{
					if (unregister) Unregister(f);
					else Register(f, path);
				}
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is IOException
				|| e is UnauthorizedAccessException || e is System.Security.SecurityException)
			{
				return Fail(5, string.Format("The module \"{0}\" was loaded but the call to {1} failed: {2}", file, entry, e.Message));
			}
			if (!silent) Console.WriteLine("{0} in {1} succeeded.", entry, file);
			return 0;
		}

		static int Fail(int code, string message)
		{
			Console.Error.WriteLine(message);
			return code;
		}

		/// <summary>The file's full path; on a case-sensitive file system a path differing only in case (as
		/// Windows would take it) is matched to the file that exists.</summary>
		static string Resolve(string file)
		{
			string path = Path.GetFullPath(file), found = Path.GetPathRoot(path);
			if (File.Exists(path)) return path;
			foreach (string part in path.Substring(found.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
			{
				found = Directory.Exists(found) ? Directory.EnumerateFileSystemEntries(found)
					.FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
				if (found == null) return path;
			}
			return found;
		}

		static List<Declared> Parse(string text)
		{
			var list = new List<Declared>();
			int n = 0;
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.Trim();
				n++;
				if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
				if (line.Equals("[filter]", StringComparison.OrdinalIgnoreCase))
				{
					list.Add(new Declared());
					continue;
				}
				int eq = line.IndexOf('=');
				if (list.Count == 0 || eq < 0) throw new FormatException("line " + n + " is not key = value in a [filter]");
				string value = line.Substring(eq + 1).Trim();
				Declared f = list[list.Count - 1];
				switch (line.Substring(0, eq).Trim().ToLowerInvariant())
				{
				case "name": f.Name = value; break;
				case "clsid":
					if (!Guid.TryParse(value, out f.Clsid)) throw new FormatException("line " + n + ": not a CLSID");
					break;
				case "merit":
					f.Data.Merit = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(value.Substring(2), 16) : uint.Parse(value);
					break;
				case "pin":
					string[] words = value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0 || (words[0] != "in" && words[0] != "out")) throw new FormatException("line " + n + ": a pin is in or out");
					f.Data.Pins.Add(new PinData { Output = words[0] == "out", Types = words.Skip(1).Select(PinType).ToList() });
					break;
				default: throw new FormatException("line " + n + ": unknown key");
				}
			}
			if (list.Any(f => string.IsNullOrEmpty(f.Name) || f.Clsid == Guid.Empty)) throw new FormatException("a [filter] has no name or clsid");
			return list;
		}

		static Guid[] PinType(string type)
		{
			int colon = type.IndexOf(':');
			return new[] { Part(colon < 0 ? type : type.Substring(0, colon)), colon < 0 ? Guid.Empty : Part(type.Substring(colon + 1)) };
		}

		static Guid Part(string p)
		{
			if (p == "*") return Guid.Empty;
			if (p.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return FourCC(Convert.ToInt32(p.Substring(2), 16));
			if (p.Length == 4) return FourCC(BitConverter.ToInt32(Encoding.ASCII.GetBytes(p), 0));
			return Guid.Parse(p);
		}

		/// <summary>The GUID XXXXXXXX-0000-0010-8000-00AA00389B71 of a FourCC or a WAVE format tag.</summary>
		static Guid FourCC(int data1)
		{
			return new Guid(data1, 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71);
		}

		/// <summary>Under Mono HKCR is not a view of HKLM\SOFTWARE\Classes, so class keys go under both.</summary>
		static RegistryKey[] ClassRoots()
		{
			return new[] { Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes"), Registry.ClassesRoot };
		}

		static void Register(Declared f, string path)
		{
			foreach (RegistryKey root in ClassRoots())
			{
				using (RegistryKey k = root.CreateSubKey(@"CLSID\{" + f.Clsid + "}"))
				using (RegistryKey server = k.CreateSubKey("InprocServer32"))
				{
					k.SetValue(null, f.Name);
					server.SetValue(null, path);
					server.SetValue("ThreadingModel", "Both");
				}
			}
			FilterData.Register(f.Clsid, f.Name, f.Data);
		}

		static void Unregister(Declared f)
		{
			foreach (RegistryKey root in ClassRoots())
			{
				root.DeleteSubKeyTree(@"CLSID\{" + f.Clsid + "}", false);
			}
			FilterData.Unregister(f.Clsid);
		}
	}
}

// Stands in for the TrID file identifier (TrID.exe): ranks the definitions in TrIDDefs.TRD that match a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

class Def { public string Ext, Desc; public List<KeyValuePair<int, byte[]>> Patterns = new List<KeyValuePair<int, byte[]>>(); }

static class Program {
	static int Main(string[] args) {
		string file = null; int max = 10;
		foreach (string a in args) {
			if (a.StartsWith("-r:", StringComparison.OrdinalIgnoreCase)) int.TryParse(a.Substring(3), out max);
			else file = a;
		}
		Console.WriteLine("TrID stand-in - file identifier (CodecInstaller stubs)");
		if (file == null) { Console.WriteLine("Usage: TrID <file> [-r:N]"); return 1; }
		// the program starts it as StartupPath + "\\TrID.exe": Mono keeps that backslash in the path
		string trd = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/')), "TrIDDefs.TRD");
		if (!File.Exists(trd)) { Console.WriteLine("Error: definitions file not found: " + trd); return 1; }
		if (!File.Exists(file)) { Console.WriteLine("Error: file not found: " + file); return 1; }
		List<Def> defs = Load(trd);
		Console.WriteLine("Definitions found: " + defs.Count);
		Console.WriteLine();
		Console.WriteLine("Collecting data from file: " + file);

		byte[] head = new byte[65536]; int n;
		using (FileStream fs = File.OpenRead(file)) n = fs.Read(head, 0, head.Length);
		var hits = new List<KeyValuePair<Def, int>>();
		foreach (Def d in defs) {
			bool all = d.Patterns.All(p => p.Key + p.Value.Length <= n && p.Value.Select((b, i) => head[p.Key + i] == b).All(x => x));
			if (all) hits.Add(new KeyValuePair<Def, int>(d, d.Patterns.Sum(p => p.Value.Length)));
		}
		if (hits.Count == 0) { Console.WriteLine("Unknown!"); return 0; }
		double total = hits.Sum(h => h.Value);
		foreach (var h in hits.OrderByDescending(h => h.Value).Take(Math.Max(1, max)))
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,5:0.0}% ({1}) {2} ({3}/{4})",
				100.0 * h.Value / total, h.Key.Ext, h.Key.Desc, h.Value, h.Key.Patterns.Count));
		return 0;
	}

	/// <summary>
	/// TrIDDefs.TRD is a binary package for the real TrID, but this stub reads it as text. A line
	/// starting with a dot opens a definition (extension, then description), and each later line
	/// gives an offset and hex bytes.
	/// </summary>
	static List<Def> Load(string path) {
		var defs = new List<Def>();
		foreach (string raw in File.ReadAllLines(path)) {
			string line = raw.Trim();
			if (line.Length == 0 || line[0] == '#') continue;
			if (line[0] == '.') {
				int sp = line.IndexOf(' ');
				defs.Add(new Def { Ext = sp < 0 ? line : line.Substring(0, sp), Desc = sp < 0 ? "" : line.Substring(sp + 1).Trim() });
				continue;
			}
			string[] parts = line.Split(new[] { ' ', '\t' }, 2);
			string hex = parts.Length > 1 ? parts[1].Replace(" ", "").Replace("\t", "") : "";
			byte[] bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
			if (defs.Count > 0 && bytes.Length > 0) defs[defs.Count - 1].Patterns.Add(new KeyValuePair<int, byte[]>(int.Parse(parts[0]), bytes));
		}
		return defs.Where(d => d.Patterns.Count > 0).ToList();
	}
}

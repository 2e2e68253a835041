using System;
using System.IO;
using BrinoNor;

/// <summary>
/// Opens the .ini file given on the command line, reads, sets and removes values through
/// BrinoNor.Ini, and prints what it reads and the file as it is then written.
/// </summary>
static class IniExample {
	static void Main(string[] args) {
		Ini ini = new Ini(args[0]);
		Console.WriteLine("program/name = " + ini.GetValue("program", "name"));
		Console.WriteLine("program/version = " + ini.GetValue("program", "version", "(none)"));
		ini.SetValue("program", "version", "2.10.4.0");
		Console.WriteLine("program/version = " + ini.GetValue("program", "version", "(none)"));
		ini.RemoveEntry("program", "name");
		Console.WriteLine("program/name = " + (ini.GetValue("program", "name") ?? "(removed)"));
		ini.RemoveSection("old");
		Console.WriteLine("old/key = " + (ini.GetValue("old", "key") ?? "(removed)"));
		Console.Write(File.ReadAllText(args[0]));
	}
}

// Tests of the BrinoNor Ini library: reading, setting and removing values in a file with comments.
using System;
using System.IO;
using BrinoNor;
using Xunit;

namespace Tests
{
	public class IniTests
	{
		[Fact]
		public void WriteKeepsCommentsAndWritesEachKeyOnce()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "# comment\n[old]\nk=v\n[s]\na=\nb=1\n");
			Ini ini = new Ini(file);
			Assert.Equal("", ini.GetValue("s", "a"));
			Assert.Equal("none", ini.GetValue("s", "c", "none"));
			ini.SetValue("s", "b", "2");
			ini.SetValue("s", "c", "3");
			ini.RemoveEntry("s", "c");
			ini.RemoveSection("old");
			Assert.Equal("# comment\n[s]\na=\nb=2\n".Replace("\n", Environment.NewLine), File.ReadAllText(file));
			Assert.Null(new Ini(file).GetValue("old", "k"));
			File.Delete(file);
		}
	}
}

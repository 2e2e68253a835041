using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CodecInstaller
{
	/// <summary>
	/// One guess of TrID: a line such as " 66.7% (.AVI) Audio Video Interleave (8/2)".
	/// </summary>
	public class TrIDItem
	{
		private static readonly Regex riga = new Regex(@"^\s*([0-9.]+)% \(([^)]*)\) (.*)$");

		private double percentuale;
		private string estensione;
		private string descrizione;

		/// <exception cref="ArgumentException">line is not a TrID result line.</exception>
		public TrIDItem(string line)
		{
			Match m = riga.Match(line);
			if (!m.Success)
				throw new ArgumentException("Not a TrID result: " + line, "line");
			this.percentuale = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
			this.estensione = m.Groups[2].Value;
			this.descrizione = m.Groups[3].Value.Trim();
		}

		public TrIDItem(int percent, string extension, string description)
		{
			this.percentuale = percent;
			this.estensione = extension;
			this.descrizione = description;
		}

		public string Extension { get { return this.estensione; } }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:0.0}% ({1}) {2}", this.percentuale, this.estensione, this.descrizione);
		}
	}

	/// <summary>
	/// TrID.exe or its definitions are missing.
	/// </summary>
	public class TrIDNotFoundException : Exception
	{
	}
}

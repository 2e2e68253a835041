using System;

namespace CodecInstaller
{
	/// <summary>
	/// One guess of TrID.
	/// </summary>
	public class TrIDItem
	{
		public TrIDItem(string line) { }

		public TrIDItem(int percent, string extension, string description) { }

		public string Extension { get { return null; } }
	}

	/// <summary>
	/// TrID.exe or its definitions are missing.
	/// </summary>
	public class TrIDNotFoundException : Exception
	{
	}
}

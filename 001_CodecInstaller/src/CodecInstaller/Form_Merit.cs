using System;

namespace CodecInstaller
{
	/// <summary>
	/// Backups of a filter's registration data, and filter names.
	/// </summary>
	class Form_Merit
	{
		public static void CreateBackup(string file, FilterDescription desc) { }

		public static FilterDescription LoadBackup(string file) { return null; }

		public static string GetFilterName(Guid clsid) { return null; }
	}
}

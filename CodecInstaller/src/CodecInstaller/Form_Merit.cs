using System;
using System.Xml;

namespace CodecInstaller
{
	/// <summary>
	/// Backups of a filter's registration data, and filter names.
	/// </summary>
	class Form_Merit
	{
		public static void CreateBackup(string file, FilterDescription desc)
		{
			desc.ToXmlDocument().Save(file);
		}

		public static FilterDescription LoadBackup(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return FilterDescription.FromXmlDocument(doc);
		}

		public static string GetFilterName(Guid clsid)
		{
			return new Codec(clsid).Descrizione;
		}
	}
}

/*
 * Holds a filter's GUID, display name and binary data, and converts them to and from a small XML
 * document. ToXmlDocument writes one filter element under a filters root, with the data encoded as
 * Base64. FromXmlDocument reads back the first such element by XPath.
 */
using System;
using System.Xml;
using BrinoNor;

namespace CodecInstaller
{
    [Serializable]
    class FilterDescription
    {
        public Guid filterGuid;
        public string name;
        public byte[] filterData;

        public FilterDescription(Codec filter)
        {
            this.filterGuid = filter.GUID;
            this.name = filter.Descrizione;
            this.filterData = filter.FilterData;
        }

        public FilterDescription(Guid filterGuid, string name, byte[] filterData)
        {
            this.filterGuid = filterGuid;
            this.name = name;
            this.filterData = filterData;
        }

        public XmlDocument ToXmlDocument()
        {
            XmlDocument document = new XmlDocument();
            XmlNode filters = document.AppendChild(document.CreateElement("filters"));
            XmlNode filter = filters.AppendChild(document.CreateElement("filter"));
            XmlElement element = document.CreateElement("name");
            element.AppendChild(document.CreateTextNode(this.name));
            filter.AppendChild(element);
            element = document.CreateElement("guid");
            element.AppendChild(document.CreateTextNode(this.filterGuid.ToString()));
            filter.AppendChild(element);
            element = document.CreateElement("data");
            // Convert.ToBase64String throws if filterData is null.
            element.AppendChild(document.CreateTextNode(Convert.ToBase64String(this.filterData)));
            filter.AppendChild(element);
            document.Normalize();
            return document;
        }

        /// <summary>
        /// Expects the layout that ToXmlDocument produces. If any of the three text nodes is
        /// absent, SelectSingleNode returns null and reading .Value throws. A malformed GUID or
        /// Base64 string also throws a FormatException.
        /// </summary>
        public static FilterDescription FromXmlDocument(XmlDocument doc)
        {
            string name = doc.SelectSingleNode("/filters/filter/name/text()").Value;
            string guid = doc.SelectSingleNode("/filters/filter/guid/text()").Value;
            string data = doc.SelectSingleNode("/filters/filter/data/text()").Value;
            return new FilterDescription(new Guid(guid), name, Convert.FromBase64String(data));
        }
    }
}

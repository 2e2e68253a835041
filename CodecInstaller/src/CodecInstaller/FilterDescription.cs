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
            XmlNode node = document.AppendChild(document.CreateElement("filters"));
            // Only one filter element is written, although the root element is plural.
            XmlNode node2 = node.AppendChild(document.CreateElement("filter"));
            XmlElement newChild = document.CreateElement("name");
            newChild.AppendChild(document.CreateTextNode(this.name));
            node2.AppendChild(newChild);
            newChild = document.CreateElement("guid");
            newChild.AppendChild(document.CreateTextNode(this.filterGuid.ToString()));
            node2.AppendChild(newChild);
            newChild = document.CreateElement("data");
            // Binary registration data is stored as Base64 text. A null filterData throws here.
            newChild.AppendChild(document.CreateTextNode(Convert.ToBase64String(this.filterData)));
            node2.AppendChild(newChild);
            // Normalize merges adjacent text nodes, so each value is read back as a single text()
            // node.
            document.Normalize();
            return document;
        }

        public static FilterDescription FromXmlDocument(XmlDocument doc)
        {
            // Reads only the first filter element. A missing element or an empty text node makes
            // SelectSingleNode return null, and the Value access then throws.
            string name = doc.SelectSingleNode("/filters/filter/name/text()").Value;
            string g = doc.SelectSingleNode("/filters/filter/guid/text()").Value;
            string input = doc.SelectSingleNode("/filters/filter/data/text()").Value;
            // The GUID text must be in a format the Guid constructor accepts, as produced by
            // Guid.ToString().
            return new FilterDescription(new Guid(g), name, Convert.FromBase64String(input));
        }
    }
}

// Stand-in for Mono.Xml's SmallXmlParser: hands the document on to System.Xml's reader and calls
// the content handler for each element start, element end and text run.
using System.IO;
using System.Xml;

namespace Mono.Xml
{
    public class SmallXmlParser
    {
        public interface IContentHandler
        {
            void OnStartElement(string name, IAttrList attrs);
            void OnEndElement(string name);
            void OnChars(string text);
        }

        public interface IAttrList
        {
            /// <summary>The attribute's value, or null when the element lacks it.</summary>
            string GetValue(string name);
        }

        class AttrList : IAttrList
        {
            readonly XmlReader reader;
            public AttrList(XmlReader reader) { this.reader = reader; }
            public string GetValue(string name) => reader.GetAttribute(name);
        }

        public void Parse(TextReader input, IContentHandler handler)
        {
            using XmlReader reader = XmlReader.Create(input, new XmlReaderSettings { IgnoreComments = true });
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string name = reader.Name;
                        handler.OnStartElement(name, new AttrList(reader));
                        if (reader.IsEmptyElement) handler.OnEndElement(name);
                        break;
                    case XmlNodeType.EndElement:
                        handler.OnEndElement(reader.Name);
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                        handler.OnChars(reader.Value);
                        break;
                }
            }
        }
    }
}

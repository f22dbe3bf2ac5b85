using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Syobon_NetLib
{
    /// <summary>
    /// XML on a single line, so that it fits into one protocol line.
    /// </summary>
    public static class XmlSerializer
    {
        /// <summary>
        /// Reads an object written by Serialize.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes obj without declaration, indentation or line breaks (line breaks in values are
        /// written as character references, which Deserialize reads back).
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = false,
                OmitXmlDeclaration = true,
                NewLineHandling = NewLineHandling.Entitize
            };
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");

            using (StringWriter text = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    serializer.Serialize(writer, obj, namespaces);
                }
                return text.ToString().Replace("\r", "&#xD;").Replace("\n", "&#xA;");
            }
        }
    }
}

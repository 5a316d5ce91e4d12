/*
 * Deserializes an XML string into T with XmlSerializer, with DTD processing ignored and no XML
 * resolver set, so no external resources are fetched.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Dorderia.Merger.Code.Common
{
    internal class Serializer : ISerializer
    {
        public T Deserialize<T>(string source)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                using (var reader = new StreamReader(stream))
                {
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    using (var xmlReader = XmlReader.Create(reader, settings))
                    {
                        // XmlSerializer throws when the text is not XML that maps to T.
                        return (T)xmlSerializer.Deserialize(xmlReader);
                    }
                }
            }
        }
    }
}

/*
 * Converts objects to and from XML with two serializers. XmlSerializer serves the string and
 * stream based entity methods, and DataContractSerializer serves the file based SerializeInto and
 * DeserializeFrom, which need matching known types on both sides. GetXmlHeader reads only one
 * element of a file. No method catches exceptions, so I/O and format errors reach the caller.
 * Readers and writers are opened and disposed within one call, except the stream passed to
 * XmlToEntity.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// XML (de)serialization: XmlSerializer for the "entity" files (EntityToXml / XmlToEntity),
    /// DataContractSerializer with known types for settings and exports (SerializeInto /
    /// DeserializeFrom, which throw SerializationException on bad content).
    /// </summary>
    public static class LantavoXmlManager
    {
        public static string EntityToXml<T>(T entity)
        {
            // Uses the runtime type so a derived instance keeps its own members; with a null
            // entity only T is known.
            XmlSerializer serializer = new XmlSerializer(entity == null ? typeof(T) : entity.GetType());
            // A StringWriter reports UTF-16, so the XML declaration in the result names utf-16.
            using (StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            {
                serializer.Serialize(writer, entity);
                return writer.ToString();
            }
        }

        public static T XmlToEntity<T>(Stream stream, XmlSerializer serializer)
        {
            // A passed serializer can be reused across calls; it must produce something castable
            // to T, or the cast throws.
            return (T)(serializer ?? new XmlSerializer(typeof(T))).Deserialize(stream);
        }

        public static T XmlToEntity<T>(string filePath, XmlSerializer serializer)
        {
            // The file stream is disposed here; the stream overload itself leaves its stream open.
            using (FileStream stream = File.OpenRead(filePath))
            {
                return XmlToEntity<T>(stream, serializer);
            }
        }

        public static T XmlToEntity<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static void SerializeInto<T>(string filePath, T entity, params Type[] knownTypes)
        {
            // An explicit null for knownTypes becomes an empty list; derived types that are not
            // listed cannot be written.
            DataContractSerializer serializer = new DataContractSerializer(typeof(T), knownTypes ?? Type.EmptyTypes);
            // Indented output, UTF-8 with no byte order mark.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                serializer.WriteObject(writer, entity);
            }
        }

        public static T DeserializeFrom<T>(string filePath, params Type[] knownTypes)
        {
            // Needs the same known types that SerializeInto used, or content of unlisted derived
            // types fails to read.
            DataContractSerializer serializer = new DataContractSerializer(typeof(T), knownTypes ?? Type.EmptyTypes);
            using (XmlReader reader = XmlReader.Create(filePath))
            {
                return (T)serializer.ReadObject(reader);
            }
        }

        /// <summary>
        /// The first "Header" element of the file as LantavoHeader, or null if it has none.
        /// </summary>
        public static LantavoHeader GetXmlHeader(string filePath)
        {
            XDocument document = XDocument.Load(filePath);
            // Matches by local name only, so a Header in any namespace counts; the first one in
            // document order wins.
            XElement headerElement = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "Header");
            if (headerElement == null) return null;
            // The root is set to the found element's namespace because XmlSerializer checks the
            // root name and namespace and rejects a mismatch.
            XmlSerializer serializer = new XmlSerializer(typeof(LantavoHeader), new XmlRootAttribute("Header") { Namespace = headerElement.Name.NamespaceName });
            using (XmlReader reader = headerElement.CreateReader())
            {
                return (LantavoHeader)serializer.Deserialize(reader);
            }
        }
    }
}

/*
 * Wraps XmlSerializer for reading and writing whole objects as XML, logging failures instead of
 * throwing them. GetSerializer keeps one cached serializer per type for the XmlReader and
 * XmlWriter extensions, while SerializeObject and DeserializeObject build a new serializer on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class XMLSerializer
{
    private static Dictionary<Type, XmlSerializer> s_serializerCache = new Dictionary<Type, XmlSerializer>();
    public static XmlSerializer GetSerializer<T>()
    {
        Type type = typeof(T);
        XmlSerializer serializer;
        // If construction fails, the error is logged, nothing is cached and null is returned, so
        // the next call tries again.
        if (!s_serializerCache.TryGetValue(type, out serializer))
        {
            try
            {
                serializer = new XmlSerializer(type);
                s_serializerCache.Add(type, serializer);
            }
            catch (InvalidOperationException e)
            {
                Debug.LogException(e);
            }
        }

        return serializer;
    }

    public static void SerializeObject(Stream stream, object obj)
    {
        try
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            // Writes UTF-8 with no byte order mark, indented by three spaces; SaveLoadXml decodes
            // the stream bytes as UTF-8 text.
            XmlTextWriter xmlWriter = new XmlTextWriter(stream, new UTF8Encoding(false));
            xmlWriter.Formatting = Formatting.Indented;
            xmlWriter.IndentChar = ' ';
            xmlWriter.Indentation = 3;
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace keeps the default xsi and xsd
            // declarations off the root element.
            namespaces.Add(string.Empty, string.Empty);

            serializer.Serialize(xmlWriter, obj, namespaces);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static T DeserializeObject<T>(string xml)
    {
        try
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(xml);

            XmlSerializer deserializer = new XmlSerializer(typeof(T));
            MemoryStream memoryStream = new MemoryStream(buffer);
            return (T)deserializer.Deserialize(memoryStream);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return default(T);
        }
    }
}

using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Deserializes one object of type T from the reader using the cached serializer.
/// </summary>
public static class XmlReaderEx
{
    public static T Read<T>(this XmlReader reader)
    {
        return (T)XMLSerializer.GetSerializer<T>().Deserialize(reader);
    }
}

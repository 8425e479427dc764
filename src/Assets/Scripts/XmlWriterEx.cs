/*
 * Extension writes for an XmlWriter: one serializes an object with the cached serializer and no
 * namespace declarations, and the other writes a named element holding the object's ToString text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public static class XmlWriterEx
{
    public static void Write<T>(this XmlWriter writer, T obj)
    {
        try
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);

            XMLSerializer.GetSerializer<T>().Serialize(writer, obj, namespaces);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static void Write<T>(this XmlWriter writer, string name, T obj)
    {
        writer.WriteElementString(name, obj.ToString());
    }
}

/*
 * Wraps a list of items for XML: each item is written as its ItemGenerator string, and reading
 * takes a list of those strings and turns each back into an item.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class ItemList : IXmlSerializable
{
	public List<Item> Items = new List<Item>();

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		reader.ReadStartElement();
		// Replaces Items with a new list instead of adding to the old one.
		Items = reader.Read<List<string>>().ConvertAll(id => ItemGenerator.DeserializeItem(id));
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.Write(Items.ConvertAll(item => ItemGenerator.SerializeItem(item)));
	}
}

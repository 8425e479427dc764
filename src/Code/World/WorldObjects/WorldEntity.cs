/*
 * Base for world things saved to XML by position. The explicit IXmlSerializable.ReadXml calls the
 * virtual ReadXml, which opens the element and reads the position. It closes the element only
 * after every override has read its fields, so an override must call the base first and must not
 * read the end element itself.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class WorldEntity : IXmlSerializable
{
    public Point Position;

    public WorldEntity() { }
    public WorldEntity(Point position)
    {
        Position = position;
    }

    public XmlSchema GetSchema()
    {
        return null;
    }

    void IXmlSerializable.ReadXml(XmlReader reader)
    {
        ReadXml(reader);
        reader.ReadEndElement();
    }

    public virtual void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();
        reader.ReadStartElement();
        Position = reader.Read<Point>();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.Write<Point>(Position);
    }
}

/*
 * A positioned world entity with a type, a state and a message. It is saved after the base
 * position in the fixed order type, state, message, and ReadXml reads them back in that same
 * order. NextTurn does nothing here; subclasses override it.
 */
using System.Xml;

public class WorldEvent : WorldEntity
{
    public WorldEventType Type;
    public WorldEventState State;
    public string Message;

    public WorldEvent()
    {
    }

    public WorldEvent(Point position, WorldEventType type, string message) : base(position)
    {
        Type = type;
        State = WorldEventState.New;
        Message = message;
    }

    public virtual void NextTurn()
    {
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Type = reader.Read<WorldEventType>();
        State = reader.Read<WorldEventState>();
        Message = reader.Read<string>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<WorldEventType>(Type);
        writer.Write<WorldEventState>(State);
        writer.Write<string>(Message);
    }
}

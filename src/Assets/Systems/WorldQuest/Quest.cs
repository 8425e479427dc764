/*
 * Base runtime quest linking a QuestType asset to start and end map points. It fills the type's
 * text templates with the names of the town and dungeon found there. It notifies the world objects
 * at those points when it begins or completes. Subclasses override the event hooks, and XML
 * serialization writes the base fields first so that each subclass appends its own fields after
 * calling the base.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using UnityEngine;

[System.Serializable]
public class Quest : IXmlSerializable
{
    public QuestType Type;
    public bool Completed;
    public Point Start;
    public Point End;
    public string Description;
    public string Info;


    public Quest()
    {
    }

    public Quest(QuestType type, Point start, Point end)
    {
        Type = type;
        Completed = false;
        Start = start;
        End = end;
        // FixString is virtual, so a subclass override runs here before that subclass's
        // constructor body has set its fields.
        Description = FixString(Type.Description);
        Info = FixString(Type.Info );
    }

    /// <summary>
    /// Rebuilds the texts, picking up the world objects and subclass values present at start.
    /// </summary>
    public virtual void Begin()
    {
        Description = FixString(Type.Description);
        Info = FixString(Type.Info);
    }

    public virtual void NextTurn()
    {

    }

    public virtual bool CompleteMission(Point worldPoint)
    {
        return Completed;
    }

    public virtual void PartyMoved(WorldParty wp, Point worldPoint)
    {
    }

    protected void SignalOwnersComplete()
    {
        WorldObject wo = Game.World.FindObject(Start);
        if ( wo != null )
        {
            wo.QuestComplete(this);
        }
        wo = Game.World.FindObject(End);
        // The End check avoids a second notification when both points hold the same object, a
        // check that SignalOwnersBegun does not make.
        if ( wo != null && End != Start )
        {
            wo.QuestComplete(this);
        }
    }

    protected void SignalOwnersBegun()
    {
        WorldObject wo = Game.World.FindObject(Start);
        if ( wo != null )
        {
            wo.QuestBegun(this);
        }
        wo = Game.World.FindObject(End);
        if ( wo != null )
        {
            wo.QuestBegun(this);
        }

    }

    public virtual string FixString( string template )
    {
        WorldObject startObject = Game.World.FindObject(Start);
        WorldObject endObject = Game.World.FindObject(End);

        // The town text prefers a Town at End, then a Town at Start, then a QuestWorldObject at
        // End, then one at Start.
        WorldObject town = endObject as Town ?? startObject as Town;

        town = town ?? endObject as QuestWorldObject ?? startObject as QuestWorldObject;


        WorldObject dungeon = endObject as DungeonWorldObject ?? startObject as DungeonWorldObject;

        if ( dungeon != null )
            template = template.Replace("{Dungeon}", dungeon.Name );
        if ( town != null )
            template = template.Replace("{Town}", town.Name );

      
        return template;
    }



	#region IXmlSerializable Members

	public XmlSchema GetSchema() 
	{
		return null;
	}

	void IXmlSerializable.ReadXml(XmlReader reader)
	{
		ReadXml(reader);
		// Closes the wrapper element opened by ReadStartElement in the virtual ReadXml, after
		// every subclass field has been read.
		reader.ReadEndElement();
	}

	public virtual void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		reader.ReadStartElement();
		if ( !reader.IsEmptyElement )
		{
		    string typeName = XmlReaderEx.Read<string>(reader);

            // The type is resolved by asset name, and an unknown name leaves Type null.
            Type = QuestType.FindType(typeName);
            Completed = XmlReaderEx.Read<bool>(reader);
			Start = XmlReaderEx.Read<Point>(reader);
			End = XmlReaderEx.Read<Point>(reader);
            Description = XmlReaderEx.Read<string>(reader);
            Info = XmlReaderEx.Read<string>(reader);
		}
	}

	public virtual void WriteXml(XmlWriter writer) 
	{
        XmlWriterEx.Write<string>(writer, Type.name);
        XmlWriterEx.Write<bool>(writer, Completed);
        XmlWriterEx.Write<Point>(writer, Start);
        XmlWriterEx.Write<Point>(writer, End);
        XmlWriterEx.Write<string>(writer, Description);
        XmlWriterEx.Write<string>(writer, Info);
	}

    	#endregion
}

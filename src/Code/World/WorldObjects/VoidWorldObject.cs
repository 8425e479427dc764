/*
 * A void marker that waits 10 turns and acts on the next one, when its counter drops below zero.
 * It sends every party on its tile to the first town, spawns another void, and turns its tile into
 * void terrain. It then marks itself dead and posts an alert. The counter is saved so the
 * countdown continues after loading.
 */
using System.Linq;
using System.Xml;

public class VoidWorldObject : WorldObject
{
    private int m_counter;

    public VoidWorldObject() { }
    public VoidWorldObject(WorldObjectType type, Point pos)
        : base(type, pos)
    {
        m_counter = 10;
    }

    public override void NextTurn()
    {
        base.NextTurn();

        m_counter--;
        if (m_counter < 0)
        {
            bool found = false;
            // The scan stops after each match, so the foreach never continues after
            // DisassembleParty. It starts over until no party remains on the tile.
            do
            {
                found = false;
                foreach (WorldParty p in Game.World.Parties)
                {
                    if (p.Position == Position)
                    {
                        Game.World.DisassembleParty(p, Game.World.Towns.First());
                        found = true;
                        break;
                    }
                }
            }
            while (found);

            Game.World.SpawnVoid();

            Game.World.Terrain[Position] = (byte)TerrainType.Void;
            Game.World.Tiles[Position] = 255;

            Alive = false; // kill self

            Game.World.Events.Add(new NotificationWorldEvent(Position, WorldEventType.Alert, "This land has been claimed by the void."));
        }
    }

    public override void Draw(HexTileRenderer renderer)
    {
        base.Draw(renderer);
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        m_counter = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<int>(m_counter);
    }
}

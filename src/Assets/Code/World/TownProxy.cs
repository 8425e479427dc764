/*
 * A world-map tile standing for one outer lot of a town. It stores the town's position and its lot
 * number, finds the town by position on demand, and draws the animation chosen by
 * Town.ConstructBuilding.
 */
using System.Xml.Serialization;

public class TownProxy : WorldObject
{
    public TownProxy()
    {
    }

    /// <summary>
    /// Slot numbers start at 1 because lot 0, the town hall, has no proxy; the first proxy added
    /// gets 1.
    /// </summary>
    public TownProxy(WorldObjectType type, Point pos, Town town) : base(type, pos)
    {
        TownPosition = town.Position;
        TownSlot = town.Proxies.Count + 1;

        town.Proxies.Add(this);
    }

    /// <summary>
    /// Looked up on every access; null if no town stands at TownPosition.
    /// </summary>
    public Town Town
    {
        get
        {
            var wo = Game.World.FindObject(TownPosition);
            return wo as Town;
        }
    }

    public int WorldIcon
    {
        get { return Icon; }
        set { Icon = value; }
    }

    public override void Draw(HexTileRenderer renderer)
    {
        var animAtlas = (AnimatedTextureAtlas)renderer.TileSet;
        // Icon indexes the tile set's animations; only frame 0 is drawn.
        var anim = animAtlas.Animations[Icon];

        var frameIdx = 0;
        renderer.DrawTile(Position.X, Position.Y, anim.Frames[frameIdx]);
    }

    public override void ReadXml(System.Xml.XmlReader reader)
    {
        base.ReadXml(reader);

        TownPosition = reader.Read<Point>();
        TownSlot = reader.Read<int>();
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write(TownPosition);
        writer.Write(TownSlot);
    }

    public Point TownPosition;
    public int TownSlot;
}

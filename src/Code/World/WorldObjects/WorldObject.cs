/*
 * The base for every object on the world map. CreateObject picks the subclass from the type's
 * BaseType. Subclasses override the virtual hooks for turns, interactions, quests and drawing. In
 * the interaction order, WantInteraction and AutoInteraction decide whether to engage,
 * BeginInteraction records the party, and Interact reports whether the world UI may proceed.
 * EndInteraction then clears the party. Type is saved by name and looked up again on load, so a
 * name must match a registered type.
 */
using UnityEngine;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

public class WorldObject : WorldEntity
{
    /// <summary>
    /// Saved by name in WriteXml and restored through FindType, not through XmlSerializer.
    /// </summary>
    [XmlIgnore]
    public WorldObjectType Type;
    /// <summary>
    /// Subclasses set this to false to mark the object dead.
    /// </summary>
    public bool Alive = true;
    public string Name;
    public WorldParty InteractingParty;
    [XmlIgnore]
    public int Icon;

    public WorldObject() { }
    protected WorldObject(WorldObjectType type, Point position) : base(position)
    {
        Type = type;
        InteractingParty = null;
        Name = NameGenerator.GenerateName(type);
    }

    [XmlIgnore]
    public virtual string Description { get { return Type.Description; } }

    /// <summary>
    /// Mismatched types for CrystalTower, Dungeon, Mine and Treasure log an error and return null.
    /// Town and Outpost cast directly, so a wrong type throws. A proxy binds to the most recently
    /// added town in the list. Any unlisted base type gets a plain WorldObject.
    /// </summary>
    public static WorldObject CreateObject(WorldObjectType type, Point position)
    {
        switch (type.BaseType)
        {
            case WorldObjectBaseType.Town:
                return new Town((WorldTownType)type, position);

            case WorldObjectBaseType.Outpost:
                return new CapturableTown((WorldTownType)type, position);

            case WorldObjectBaseType.TownProxy:
                return new TownProxy(type, position, Game.World.Towns.Last());
				
			case WorldObjectBaseType.CrystalTower:
				if (type is WorldDungeonType)
                {
                    return new CrystalTowerWorldObject(type, position);
                }
                else
                {
                    Debug.LogError("Not valid dungeon " + type);
                }
                return null;

            case WorldObjectBaseType.Dungeon:
                if (type is WorldDungeonType)
                {
                    return new DungeonWorldObject(type, position);
                }
                else
                {
                    Debug.LogError("Not valid dungeon " + type);
                }
                return null;

            case WorldObjectBaseType.Mine:
                if (type is WorldMineType)
                {
                    return new MineWorldObject(type, position);
                }
                else
                {
                    Debug.LogError("Not valid mine " + type);
                }
                return null;

            case WorldObjectBaseType.Treasure:
                if (type is WorldTreasureType)
                {
                    return new TreasureWorldObject(type, position);
                }
                else
                {
                    Debug.LogError("Not valid dungeon " + type);
                }
                return null;

            case WorldObjectBaseType.Quest:
                return new QuestWorldObject(type, position);

            case WorldObjectBaseType.Void:
                return new VoidWorldObject(type, position);

            case WorldObjectBaseType.Monster:
                return new MonsterWorldObject(type, position);

            case WorldObjectBaseType.ThievesGuild:
                return new ThievesGuildWorldObject(type, position);

            case WorldObjectBaseType.Trainer:
                return new TrainerWorldObject(type, position);

            default:
                return new WorldObject(type, position);

            case WorldObjectBaseType.Interactive:
                return new InteractiveWorldObject(type, position);
        }
    }

    public virtual void NextTurn()
    {
    }

    public virtual bool WantInteraction(WorldParty party)
    {
        return false;
    }

    public virtual bool AutoInteraction(WorldParty party)
    {
        return false;
    }

    public virtual void BeginInteraction(WorldParty party)
    {
        InteractingParty = party;
    }

    public virtual void EndInteraction()
    {
        InteractingParty = null;
    }

    public virtual bool Interact()
    {
        return true;
    }

    public virtual void QuestBegun(Quest q) { }
    public virtual void QuestComplete(Quest q) { }
    public virtual void QuestFailed(Quest q) { }

    public virtual void Draw(HexTileRenderer renderer)
    {
        TextureAnimationEntry anim = (renderer.TileSet as AnimatedTextureAtlas).Animations[Type.IconAnimations[Icon]];
        // Adding the position offsets neighbouring tiles in time. For example, at (2,3) with
        // FrameRate 0.25 and time 1.1, floor(4.4) = 4, and (2 + 3 + 4) % 4 frames = frame 1.
        int frame = (Position.X + Position.Y + Mathf.FloorToInt(Time.time / anim.FrameRate)) % anim.NumFrames;
        renderer.DrawTile(Position.X, Position.Y, anim.Frames[frame]);
    }

    /// <summary>
    /// Fields are read in WriteXml order, with the type name first.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        var typeName = reader.Read<string>();
        Type = WorldObjectType.FindType(typeName);
        Alive = reader.Read<bool>();
        Name = reader.Read<string>();
        Icon = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<string>(Type.Name);
        writer.Write<bool>(Alive);
        writer.Write<string>(Name);
        writer.Write<int>(Icon);
    }
}

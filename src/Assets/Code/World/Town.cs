/*
 * Represents a town on the world map that owns a fixed number of building lots, a roster of
 * stationed heroes and the proxy objects that show its outer buildings on the map. Lot 0 holds the
 * town hall, and lot k above 0 is drawn by Proxies[k-1], so ConstructBuilding updates that proxy's
 * icon. Building changes charge or refund Game.World.Resources directly. WriteXml and ReadXml must
 * keep the same field order.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Town : WorldObject
{
    public Town()
    {
    }

    /// <summary>
    /// Every lot starts null and lot 0 then receives the town hall type; Proxies starts empty and
    /// is filled by each TownProxy constructor.
    /// </summary>
    public Town(WorldTownType type, Point pos) : base(type, pos)
    {
        Proxies = new List<TownProxy>();

        BuildingList = new BuildingListWrapper();
        BuildingList.Buildings = new List<Building>(Enumerable.Repeat((Building)null, TownType.LotPositions.Length));

        Heroes = new List<Character>();

        ConstructBuilding(TownType.TownHall, 0);
    }

    [XmlIgnore]
    public List<Building> Buildings
    {
        get { return BuildingList.Buildings;  }
    }

    public WorldTownType TownType { get { return (WorldTownType)Type; } }
    
    /// <summary>
    /// True when bt can be built here: it is not a unique type already present, and every required
    /// type stands in some lot. Cost is not checked; CanConstruct does that.
    /// </summary>
    public bool IsAvailable(BuildingType bt)
    {
        if (bt.Unique)
        {
            var e = Buildings.Find(b => b != null && b.Type == bt);
            if (e != null)
                return false;
        }
        if (bt.Requires != null)
        {
            foreach (var req in bt.Requires)
            {
                if (Buildings.Find(b => b != null && b.Type == req) == null)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True only for a unique type that already stands in a lot.
    /// </summary>
    public bool UniqueAndExists(BuildingType bt)
    {
        if (bt.Unique)
        {
            var e = Buildings.Find(b => b != null && b.Type == bt);
            if (e != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Checks only the base cost (Costs[0]) against world resources, plus uniqueness; requirements
    /// are left to IsAvailable.
    /// </summary>
    public bool CanConstruct(BuildingType bt)
    {
        if (Game.World.Resources >= bt.Costs[0])
        {
            if (bt.Unique)
            {
                var e = Buildings.Find(b => b != null && b.Type == bt);
                if (e != null)
                    return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The level is raised first, then the cost of the new level is charged, so going from level 1
    /// to 2 charges Costs[2]. Resources are not checked here, so callers must check them.
    /// </summary>
    public void UpgradeBuilding(Building building)
    {
        int targetLevel = building.Level + 1;

        building.Level++;
        Game.World.Resources -= building.Type.Costs[targetLevel];
    }

    /// <summary>
    /// Refunds half the gold and crystal of the base cost plus each upgrade up to the current
    /// level, then puts an empty lot in its place. Example: Costs[0] of 100 gold and Costs[1] of 40
    /// gold at Level 1 sum to 140, so 70 is refunded.
    /// </summary>
    public Building DestroyBuilding(Building building)
    {
        TownResources refund = building.Type.Costs[0] + new TownResources();

        // refund all upgrades
        for(int i = 1; i <= building.Level; ++i)
            refund += building.Type.Costs[i];

        // dissassemble half
        refund.Gold /= 2;
        refund.Crystal /= 2;

        Game.World.Resources += refund;

        // The building must be in this town's list; otherwise IndexOf gives -1 and the indexer
        // throws.
        var idx = Buildings.IndexOf(building);
        // The slot is cleared first so the old building no longer counts in CanConstruct's
        // uniqueness check. If the empty lot can't be built, the slot stays null and null is
        // returned.
        Buildings[idx] = null;

        return ConstructBuilding(BuildingType.FindType("EmptyLot"), idx);
    }

    /// <summary>
    /// Returns null without charging when bt is null, unaffordable, or a unique type already
    /// present. Otherwise it charges Costs[0] and puts the new building in slot, replacing whatever
    /// was there.
    /// </summary>
    public Building ConstructBuilding(BuildingType bt, int slot)
    {
        if (bt == null)
            return null;

        Building b = null;

        if (CanConstruct(bt))
        {
            Game.World.Resources -= bt.Costs[0];


            // The runtime class is chosen by type name; the store-like cases cast bt to
            // StoreBuildingType, so those types must be that subclass or the cast throws.
            switch (bt.Name)
            {
                case "Crystal Hall":
                case "Outpost Fort":
                case "Swamp Outpost Tree":
                case "Fae Hive":
                    b = new BuildingTownHall(this, bt);
                    break;
                case "Weaponsmith":
                case "Armorsmith":
                case "Alchemist":
                case "Mage Guild":
                    b = new BuildingStore(this, (StoreBuildingType)bt);
                    break;
                case "Temple":
                    b = new BuildingTemple(this, (StoreBuildingType)bt);
                    break;
                case "Enchanter":
                    b = new BuildingEnchanter(this, (StoreBuildingType)bt);
                    break;
                case "Guard Tower":
                    b = new BuildingGuardTower(this, bt);
                    break;
                case "EmptyLot":
                    b = new BuildingEmpty(this, bt);
                    break;
                default:
                    if (bt is ProductionBuildingType)
                        b = new BuildingProducer(this, (ProductionBuildingType)bt);
                    else
                        b = new Building(this, bt);
                    break;
            }
            
            Buildings[slot] = b;

            // Lot 0 has no proxy. For any other lot, Proxies[slot-1] must exist, and its icon
            // becomes the animation index of the building's world icon in the World Renderer tile
            // set.
            if (slot > 0)
            {
                var go = GameObject.Find("World Renderer");
                var renderer = go.GetComponent<HexTileRenderer>();
                var animAtlas = (AnimatedTextureAtlas)renderer.TileSet;

                var proxy = Proxies[slot - 1];
                var animIdx = animAtlas.FindAnimationIndex(b.Type.WorldIconName);
                proxy.WorldIcon = animIdx;
            }
        }

        return b;
    }

    public void DisassembleParty(Party party)
    {
        DisassembleParty(party.ActiveMembers);
    }

    /// <summary>
    /// Each creature fills the first null hero entry, or is appended when none is free. Every
    /// creature must be a Character or the cast throws.
    /// </summary>
    public void DisassembleParty(IEnumerable<Creature> characters)
    {
        var heroes = Heroes;
        foreach(var c in characters)
        {
            bool found = false;

            for (int i = 0; i < heroes.Count(); ++i)
            {
                if (heroes[i] == null)
                {
                    found = true;
                    heroes[i] = (Character)c;
                    break;
                }
            }
            if (!found)
            {
                heroes.Add((Character)c);
            }
        }
    }

    /// <summary>
    /// Only owned towns advance their buildings; empty null lots are skipped.
    /// </summary>
    public override void NextTurn()
    {
        if (Owned)
        {
            foreach (var b in Buildings)
                if (b != null)
                    b.UpdateTurn();
        }
    }

    public override bool WantInteraction(WorldParty party)
    {
        return true;
    }
    
    /// <summary>
    /// For an owned town, opens the town screen and returns true; an unowned town returns false and
    /// nothing changes.
    /// </summary>
    public override bool Interact()
    {
        if (Owned)
        {
            var go = GameObject.Find("TownUI");

            go.GetComponent<TownUI>().Town = this;

            Game.SetMode(GameMode.Town);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Reads fields in the exact order WriteXml writes them. Each loaded building is linked back to
    /// this town, so every loaded slot must be non-null. Proxies are not stored, so the list is
    /// recreated as nulls sized to the lot count.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        Owned = reader.Read<bool>();
        NumFragments = reader.Read<int>();

        BuildingList = reader.Read<BuildingListWrapper>();
        Heroes = reader.Read<List<Character>>();

        foreach (var b in BuildingList.Buildings)
        {
            b.SetTown(this);
         }

        Proxies = new List<TownProxy>(Enumerable.Repeat((TownProxy)null, TownType.LotPositions.Length));
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write(Owned);
        writer.Write(NumFragments);

        writer.Write(BuildingList);
        writer.Write(Heroes);
    }

    public BuildingListWrapper BuildingList;// building wrapper

    public bool Owned;
    public List<TownProxy> Proxies; // this can be calculated
    public List<Character> Heroes;

    public int NumFragments;

    /// <summary>
    /// The XmlElement attributes map each element name to a Building subclass, so the serializer
    /// writes and reads every list entry as its concrete type; a new subclass needs its own
    /// attribute.
    /// </summary>
    public class BuildingListWrapper
    {
        [XmlElement("BuildingProducer", typeof(BuildingProducer))]
        [XmlElement("BuildingTownHall", typeof(BuildingTownHall))]
        [XmlElement("BuildingGuardTower", typeof(BuildingGuardTower))]
        [XmlElement("BuildingTemple", typeof(BuildingTemple))]
        [XmlElement("BuildingEnchanter", typeof(BuildingEnchanter))]
        [XmlElement("BuildingStore", typeof(BuildingStore))]
        [XmlElement("BuildingEmpty", typeof(BuildingEmpty))]
        [XmlElement("Building", typeof(Building))]
        public List<Building> Buildings;
    }

}

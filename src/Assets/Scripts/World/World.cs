/*
 * Builds and runs the overworld map. Generate fills the terrain and places the home town, the
 * cave, the interest-point objects, the outposts and the misc sites. It then ties the main quest
 * to the placed pillars, forge and towers, creates the starting party and items, reveals the start
 * area and remaps terrain to display tiles. NextTurn advances objects, events, fog, healing and
 * resources, while PostLoadSetup rebuilds the derived state after a load instead of Generate.
 * ObjectLayer, one object per tile for lookups, must stay in step with the Objects list, and fog
 * is kept both in the private Overlay and in TileState, which RemoveShroud updates together.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Linq;

using Debug = UnityEngine.Debug;
using WorldMapTexture = TextureAtlas;

public class World
{
    /// <summary>
    /// Values are ordered by how much is known, Hidden 0 up to Owned 3. RemoveShroud, NextTurn and
    /// ExpandBorders compare them with &lt; and &gt;=, so the member order matters.
    /// </summary>
    enum OverlayTiles
    {
        Hidden,
        Shrouded,
        Visible,
        Owned,
    }

    /// <summary>
    /// Lists start empty and Turn at 0. Terrain, ObjectLayer, Overlay, TileState and Pather stay
    /// null until Generate runs, or until a load followed by PostLoadSetup. TerrainValues entries
    /// start as default TownResources, and both cost tables are indexed by TerrainType.
    /// </summary>
    public World()
    {
        m_newObjects = new List<WorldObject>();
        Objects = new List<WorldObject>();
        Events = new List<WorldEvent>();
        Parties = new List<WorldParty>();

        Turn = 0;

        TerrainValues = new TownResources[(int)TerrainType.Count];
        TerrainValues[(int)TerrainType.Water] = new TownResources();
        TerrainValues[(int)TerrainType.Grass] = new TownResources();
        TerrainValues[(int)TerrainType.Sand] = new TownResources();
        TerrainValues[(int)TerrainType.Swamp] = new TownResources();
        TerrainValues[(int)TerrainType.Forest] = new TownResources();
        TerrainValues[(int)TerrainType.Hills] = new TownResources();
        TerrainValues[(int)TerrainType.Mountains] = new TownResources();

        // Land table, used when a step starts on a non-water tile: grass to forest costs 3 and
        // land to water costs 6. Void is 255, the largest byte value.
        TileCosts = new byte[(int)TerrainType.Count];
        TileCosts[(int)TerrainType.Water] = 6;
        TileCosts[(int)TerrainType.Grass] = 2;
        TileCosts[(int)TerrainType.Forest] = 3;
        TileCosts[(int)TerrainType.Sand] = 3;
        TileCosts[(int)TerrainType.Swamp] = 3;
        TileCosts[(int)TerrainType.Hills] = 3;
        TileCosts[(int)TerrainType.Mountains] = 4;
        TileCosts[(int)TerrainType.Void] = 255;

        // Water table, used when a step starts on water: water to water costs 2 and leaving water
        // onto any land costs 6.
        TileCostsWater = new byte[(int)TerrainType.Count];
        TileCostsWater[(int)TerrainType.Water] = 2;
        TileCostsWater[(int)TerrainType.Grass] = 6;
        TileCostsWater[(int)TerrainType.Forest] = 6;
        TileCostsWater[(int)TerrainType.Sand] = 6;
        TileCostsWater[(int)TerrainType.Swamp] = 6;
        TileCostsWater[(int)TerrainType.Hills] = 6;
        TileCostsWater[(int)TerrainType.Mountains] = 6;
        TileCostsWater[(int)TerrainType.Void] = 255;
    }

    public int Width
    {
        get { return Terrain.Width; }
    }
    public int Height
    {
        get { return Terrain.Height; }
    }
    /// <summary>
    /// Filters Objects again on every enumeration, so towns come out in the order they were added
    /// to Objects. XmlIgnore keeps this derived view out of serialisation.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<Town> Towns
    {
        get {
            foreach (WorldObject o in Objects) {
                if (o is Town)
                    yield return (Town)o;
            }
        }
    }

    /// <summary>
    /// Order matters here. ObjectLayer must exist before AddTown and AddObject, and Pather before
    /// GenerateInterestPoints. TileState must be reset to Hidden before InitializeOverlay reveals
    /// tiles, and the party must be assembled first so its vision counts. Tiles is only set at the
    /// end, so FindEmptyTile and RoutePartyTo cannot be used during generation.
    /// </summary>
    public void Generate(GameWorldSettings settings, WorldMapTexture tileSet)
    {
        GenerationSettings = settings;

        Debug.LogWarning("World " + settings.Id + " " + settings.WorldSize);

        var stop = new Stopwatch();
        stop.Start();

        // The settings Id becomes the generator seed. The stopwatch logs below are cumulative
        // milliseconds since Generate started.
        WorldGeneratorSettings wgs = new WorldGeneratorSettings(settings.WorldSize);
        wgs.Seed = settings.Id;
        Terrain = WorldGenerator.Generate2(wgs);

        Debug.LogWarning("World Generate Terrain " + stop.ElapsedMilliseconds);

        ObjectLayer = new WorldObject[Width, Height];

        Overlay = new TileMap(Width, Height);
        TileState = new byte[Width * Height];

        Resources = new TownResources { Gold = 1000, Crystal = 10 };

        Point townPos = WorldGenerator.PlaceTown(Terrain);
        Town town = AddTown(WorldObjectType.FindType("Town") as WorldTownType, townPos, false);
        town.Owned = true;

        // Cave sites are tiles two steps from the town: neighbours of neighbours that are neither
        // the town nor a direct neighbour and hold no object. A tile reachable through several
        // neighbours is added once per path, so it is more likely to be picked.
        WorldObject cave = null;
        var neighbours = Terrain.Neighbours(townPos);
        var exclusion = new List<Point>(neighbours);
        exclusion.Add(townPos);
        var caveSites = new List<Point>();
        foreach (var n in neighbours) {
            foreach (var nn in Terrain.Neighbours(n)) {
                if (!exclusion.Contains(nn) && ObjectLayer[nn.X, nn.Y] == null)
                    caveSites.Add(nn);
            }
        }
        var point = RandomEx.FromArray(caveSites);
        // The chosen tile is repainted grass before the cave goes on it. The null check repeats
        // the filter used when building caveSites.
        Terrain[point] = (byte)TerrainType.Grass;
        if (ObjectLayer[point.X, point.Y] == null) {
            cave = WorldObject.CreateObject(WorldObjectType.FindType("Cave"), point);
            AddObject(cave);
        }

        Pather = new PathFinder(Terrain);

        Debug.LogWarning("World Generate Paths " + stop.ElapsedMilliseconds);

        List<WorldInterestPoint> locations = WorldGenerator.GenerateInterestPoints(GenerationSettings.WorldSize, Terrain, Pather, townPos, ObjectLayer);

        // Treasure points alternate between the two names and are then shuffled. For 5 points the
        // list is 0,1,0,1,0, giving 3 Treasure and 2 Crystal objects in random spots. Each
        // treasure case pops the last entry, so each entry is used exactly once.
        int numTreasure = locations.Sum(ip => ip.Type == WorldInterestPointType.Treasure ? 1 : 0);
        List<int> treasureTypes = new List<int>(numTreasure);
        string[] treasureNames = { "Treasure", "Crystal" };
        for (int i = 0; i < numTreasure; ++i) {
            treasureTypes.Add(i % treasureNames.Length);
        }
        RandomEx.Shuffle(treasureTypes);

        Debug.LogWarning("World Generate Interest " + stop.ElapsedMilliseconds);

        List<WorldInterestPoint> miscPlaces = new List<WorldInterestPoint>();
        List<WorldInterestPoint> outposts = new List<WorldInterestPoint>();
        // Pillar names are shuffled and handed out one per pillar point. With more than four
        // pillar points, First would throw on the empty list, and the quest setup below needs
        // exactly one pillar of each element.
        string[] pillarNames = { "Pillar of Air", "Pillar of Earth", "Pillar of Fire", "Pillar of Water" };
        var availablePillars = new List<string>(pillarNames);
        RandomEx.Shuffle(availablePillars);
        foreach (var location in locations) {
            switch (location.Type) {
            // The home town is already placed, so town points are skipped. Outposts and misc
            // places are only collected here and are typed afterwards as whole groups.
            case WorldInterestPointType.Town:
                break;
            case WorldInterestPointType.Outpost:
                outposts.Add(location);
                break;
            case WorldInterestPointType.Tower:
                AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Crystal Tower"), location.Location));
                break;
            case WorldInterestPointType.Pillar:
                AddObject(WorldObject.CreateObject(WorldObjectType.FindType(availablePillars.First()), location.Location));
                availablePillars.RemoveAt(0);
                break;
            case WorldInterestPointType.Forge:
                AddObject(new ForgeWorldObject(WorldObjectType.FindType("The Forge"), location.Location));
                break;
            case WorldInterestPointType.Mine:
                AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Crystal Mine"), location.Location));
                break;
            case WorldInterestPointType.Interest:
                miscPlaces.Add(location);
                break;
            case WorldInterestPointType.Treasure:                
                int index = treasureTypes[treasureTypes.Count - 1];
                treasureTypes.RemoveAt(treasureTypes.Count - 1);
                AddObject(WorldObject.CreateObject(WorldObjectType.FindType(treasureNames[index]), location.Location));
                break;
            }
        }
        SelectOutposts(outposts);
        SelectMiscLocations(miscPlaces);
        
        // Every tile starts Hidden. The RemoveShroud calls made from InitializeOverlay later raise
        // the tiles around the owned town and the party.
        for (int y = 0; y < Height; ++y) {
            for (int x = 0; x < Width; ++x) {
                TileState[x + Width * y] = (byte)WorldTileState.Hidden;
            }
        }

        // quests
        var crystalTowers = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
        // These queries go through Game.World rather than this instance, so they find the pillars
        // and towers placed above only when Game.World already refers to this world. Single throws
        // unless exactly one pillar name contains each element word, and ElementAt throws if there
        // are fewer than four crystal towers.
        var pillars = Game.World.Objects.Where(wo => wo.Type.name.StartsWith("Pillar"));
        
        // The quest's stage 0 has phases ending at the Air, Earth, Fire and Water pillars in that
        // fixed order. Stage 1 ends at the forge, and stage 2 has phases ending at the first four
        // crystal towers in Objects order.
        var questType = UnityEngine.Resources.Load("Quests/Main/Main Quest", typeof(QuestType)) as QuestType;
        var quest = QuestType.CreateQuest(questType, townPos, townPos) as MultiStageQuest;
        var simpleQuest = quest.Stages[0] as MultiPhaseQuest;
        simpleQuest.Phases[0].End = pillars.Single(p => p.Name.Contains("Air")).Position;
        simpleQuest.Phases[1].End = pillars.Single(p => p.Name.Contains("Earth")).Position;
        simpleQuest.Phases[2].End = pillars.Single(p => p.Name.Contains("Fire")).Position;
        simpleQuest.Phases[3].End = pillars.Single(p => p.Name.Contains("Water")).Position;

        var forgeQuest = quest.Stages[1];
        var forge = Game.World.Objects.Find((WorldObject wo) => { return (wo.Name == "The Forge"); });
        forgeQuest.End = forge.Position;

        var complexQuest = (MultiPhaseQuest)quest.Stages[2];
        complexQuest.Phases[0].End = crystalTowers.ElementAt(0).Position;
        complexQuest.Phases[1].End = crystalTowers.ElementAt(1).Position;
        complexQuest.Phases[2].End = crystalTowers.ElementAt(2).Position;
        complexQuest.Phases[3].End = crystalTowers.ElementAt(3).Position;
        QuestManager.CreateQuest(quest);

        // The party has six slots. Four level 1 characters fill slots 0 to 3 and get their
        // starting equipment before the party is placed on the town tile.
        Party party = new Party(6);
        party.AddToParty(Character.CreatePlayer(ClassManager.Instance.FindClass("Fighter"), 1, null, PortraitManager.Instance.CreateSettings("Human", "Male")), 0);
        party.AddToParty(Character.CreatePlayer(ClassManager.Instance.FindClass("Rogue"), 1, null, PortraitManager.Instance.CreateSettings("Human", "Male")), 1);
        party.AddToParty(Character.CreatePlayer(ClassManager.Instance.FindClass("Priest"), 1, null, PortraitManager.Instance.CreateSettings("Human", "Male")), 2);
        party.AddToParty(Character.CreatePlayer(ClassManager.Instance.FindClass("Mage"), 1, null, PortraitManager.Instance.CreateSettings("Human", "Male")), 3);

		foreach( Character character in party.ActiveMembers )
		{
			character.SetStartingEquipment();
		}
		
        AssembleParty(party, townPos);

        Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));
        Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));

        InitializeOverlay();

        // Tiles holds the atlas index for each tile's terrain, while Terrain keeps the TerrainType
        // bytes the game logic reads.
        Tiles = TileMap.RemapTiles(Terrain, GetTileBinding(tileSet));

        stop.Stop();

        Debug.LogWarning("World Generate End " + stop.ElapsedMilliseconds);
    }

    /// <summary>
    /// Maps each TerrainType to the atlas index of its texture. Void maps to 255, which UpdateVoid
    /// treats as a tile that is already void. The byte casts keep only the low eight bits of each
    /// index.
    /// </summary>
    public byte[] GetTileBinding(WorldMapTexture tileSet)
    {
        byte[] result = new byte[(int)TerrainType.Count];
        result[(int)TerrainType.Water] = (byte)tileSet.FindIndex("water3_0000");
        result[(int)TerrainType.Grass] = (byte)tileSet.FindIndex("grass");
        result[(int)TerrainType.Forest] = (byte)tileSet.FindIndex("forest");
        result[(int)TerrainType.Sand] = (byte)tileSet.FindIndex("sand");
        result[(int)TerrainType.Swamp] = (byte)tileSet.FindIndex("swamp");
        result[(int)TerrainType.Hills] = (byte)tileSet.FindIndex("hills");
        result[(int)TerrainType.Mountains] = (byte)tileSet.FindIndex("mountains");
        result[(int)TerrainType.Void] = 255; // clouds
        return result;
    }

    /// <summary>
    /// Assigns one of four outpost types to each outpost location. Each type first gets a weight
    /// per location from nearby matching terrain. A maximum bipartite matching (Hopcroft-Karp) then
    /// gives each type at most one distinct location, and locations left unmatched get whichever
    /// type has been used least so far.
    /// </summary>
    private void SelectOutposts(List<WorldInterestPoint> locations)
    {
        string[] outpostTypenames = {"Outpost", "Swamp Outpost", "Fae Outpost", "Artificers Outpost" };
        WorldOutpostType[] outpostTypes = new WorldOutpostType[outpostTypenames.Length];
        for (int i = 0; i < outpostTypes.Length; ++i)
            outpostTypes[i] = WorldObjectType.FindType(outpostTypenames[i]) as WorldOutpostType;

        // How suited is an outpost for each location
        int[,] weightings = new int[outpostTypenames.Length, locations.Count];
        // A location scores 2 if its own tile matches the type's base terrain, plus 1 for each
        // matching neighbour and 1 for each matching neighbour of a neighbour. Second-ring tiles,
        // and the location itself, are reached through several neighbours and counted once per
        // path, so areas thick with that terrain score highest.
        for (int li = 0; li < locations.Count; ++li) {
            var loc = locations[li];
            // higher multiplier if the location point itself is a match for the terrain
            for (int outpostIndex = 0; outpostIndex < outpostTypenames.Length; ++outpostIndex) {
                if (Terrain[loc.Location]  == (int)outpostTypes[outpostIndex].BaseTerrain)
                    weightings[outpostIndex, li] = 2;
            }
            // Add 1 to the weighting for each neighbouring tile that is a possible match for the terrain. Also counts neighbours of neighbours
            foreach (var n in Terrain.Neighbours(loc.Location)) {
                for (int outpostIndex = 0; outpostIndex < outpostTypenames.Length; ++outpostIndex) {
                    if (Terrain[n] == (int)outpostTypes[outpostIndex].BaseTerrain)
                        weightings[outpostIndex, li] += 1;
                    foreach (var nn in Terrain.Neighbours(n)) {
                        if (Terrain[nn] == (int)outpostTypes[outpostIndex].BaseTerrain)
                            weightings[outpostIndex, li] += 1;
                    }
                }
            }
        }

        // Graph nodes 0 to 3 are outpost types, and nodes from numOutpostTypes upward are
        // locations; with 6 locations, location 2 is node 6. An edge means the type's terrain
        // appears within two steps of the location.
        int numOutpostTypes = outpostTypenames.Count();
        int numLocations = locations.Count();
        int numNodes = numOutpostTypes + numLocations;

        bool[,] possibleOutposts = new bool[numNodes, numNodes];

        // Build the bipartite matching graph
        for (int outpostIndex = 0; outpostIndex < outpostTypenames.Length; ++outpostIndex) {
            for (int li = 0; li < locations.Count; ++li) {
                if (weightings[outpostIndex, li] > 0)
                    possibleOutposts[outpostIndex, li + numOutpostTypes] = true;
            }
        }
        BipartiteMatching bm = new BipartiteMatching(possibleOutposts, numOutpostTypes, numLocations);
        bm.HopcroftKarp();

        // Matched types start with a count of 1 and unmatched types with 0. The fallback below
        // therefore uses types nobody matched before repeating any type.
        int[] outpostTypeCounts = new int[outpostTypenames.Length];
        for (int i = 0; i < outpostTypeCounts.Length; ++i)
            outpostTypeCounts[i] = bm.PairG1[i] != bm.NIL ? 1 : 0;
        
        int[] locationAssignments = bm.PairG2;

        // Walks the location nodes in order and creates each outpost town. Outposts are thus added
        // to Objects in location order, which the enemy setup below depends on.
        for (int nj = numOutpostTypes; nj < locationAssignments.Length; ++nj) {
            // Assign an outpost type to any unmatched location
            if (locationAssignments[nj] == bm.NIL) {
                // Pick the outpost type with the least number of occurrences
                int min = outpostTypeCounts.Min();
                // IndexOf returns the first lowest count. With counts {1,1,0,1} the location gets
                // type 2 and the counts become {1,1,1,1}; the next unmatched location then gets
                // type 0.
                int index = System.Array.IndexOf(outpostTypeCounts, min);
                outpostTypeCounts[index] = outpostTypeCounts[index] + 1;
                locationAssignments[nj] = index;
            }

            int locationIndex = (nj - numOutpostTypes);
            var outpost = locations[locationIndex];
            int outpostTypeIndex = locationAssignments[nj];
            var outpostType = outpostTypes[outpostTypeIndex];
            AddTown(outpostType, outpost.Location, true);
        }

        // A single outpost has no other location to face, so no enemy is set for it.
        if (locations.Count > 1) {
            // Each outpost needs to have an enemy to be able to take it over. So spread them out a bit.
            for (int i = 0; i < locations.Count; ++i) {
                var outpost = locations[i];

                // Finds the nearest other outpost by squared distance. On a tie, the strict <
                // keeps the lower index.
                int closestDist = int.MaxValue;
                int closestIndex = -1;
                for (int j = 0; j < locations.Count; ++j) {
                    if (j == i)
                        continue;

                    var other = locations[j];
                    int dist = outpost.Location.DistanceSqr(other.Location);
                    if (dist < closestDist) {
                        closestDist = dist;
                        closestIndex = j;
                    }
                }

                // ElementAt(1 + i) assumes the home town is the first Town in Objects and the
                // outposts follow in location order. That holds when nothing else placed earlier
                // in Generate is a Town.
                var town = (CapturableTown)Towns.ElementAt(1 + i);
                town.EnemyIndex = 1 + closestIndex; // +1 because eliminating enemy town
            }
        }
    }

    /// <summary>
    /// Shuffles the places, then gives them types from a repeating cycle of twelve names, so every
    /// twelve places include three Unique slots. Each Unique slot draws from the unique pool
    /// without replacement.
    /// </summary>
    private void SelectMiscLocations(List<WorldInterestPoint> miscPlaces)
    {
        string[] miscNames = { "Cottage", "Crystal Camp", "Cave", "Dungeon", "Crypt", "Labyrinth", "Tower", "TwinTowers", "TripleTowers", "Unique", "Unique", "Unique" };
        string[] uniqueNames = { "Thieves Guild", "Warrior Trainer", "School of Fire", "School of Water", "School of Stone", "School of Air", "Temple of Light", "Temple of Darkness", "Witch Hut" };

        List<string> sampleableUniqueNames = new List<string>();
        // The unique list is repeated once per 2000 tiles, rounded up, and at least once. A 64 by
        // 64 map has 4096 tiles; 4096/2000 is 2.05, which gives 3 copies and 27 entries.
        int reps = Mathf.Max(1, Mathf.CeilToInt(Width * Height / 2000.0f));
        for (int i = 0; i < reps; ++i)
            sampleableUniqueNames.AddRange(uniqueNames);

        RandomEx.Shuffle(miscPlaces);
        for (int pi = 0; pi < miscPlaces.Count; ++pi) {
            var place = miscPlaces[pi];

            string objectType = miscNames[pi % miscNames.Length];
            if (objectType == "Unique") {
                // Use one of the 'unique' building types. These can be one-off things like thieves guilds
                if (sampleableUniqueNames.Count == 0)
                    continue;

                // Once the pool is empty, Unique places are skipped and get no object. Remove
                // takes out only one copy of the drawn name, so other copies can still be drawn
                // later.
                objectType = RandomEx.FromArray(sampleableUniqueNames);
                sampleableUniqueNames.Remove(objectType);
            }
            // A name with no matching type is logged with a leading "!".
            var type = WorldObjectType.FindType(objectType);
            if (null == type) {
                Debug.Log("!" + objectType);
            }
            AddObject(WorldObject.CreateObject(type, place.Location));            
        }
    }

    /// <summary>
    /// Rebuilds the path finder, the object grid, the overlay and the town proxy links from the
    /// loaded Terrain, Objects and TileState. It must run after loading and before the world is
    /// used. ObjectLayer is refilled from each object's Position, so if two objects share a tile
    /// the later one wins.
    /// </summary>
    public void PostLoadSetup()
    {
        Pather = new PathFinder(Terrain);
        ObjectLayer = new WorldObject[Width, Height];
        foreach (var o in Objects) {
            ObjectLayer[o.Position.X, o.Position.Y] = o;
        }
        Overlay = new TileMap(Width, Height);
        for (int y = 0; y < Height; ++y) {
            for (int x = 0; x < Width; ++x) {
                // TileState only holds Hidden, Shrouded or Visible, because RemoveShroud writes
                // Visible for owned tiles too. No tile comes back as Owned here; towns raise their
                // surroundings to Owned again at the end of NextTurn.
                switch ((WorldTileState)TileState[x + y * Width]) {
                case WorldTileState.Hidden:
                    Overlay[x, y] = (byte)OverlayTiles.Hidden;
                    break;
                case WorldTileState.Shrouded:
                    Overlay[x, y] = (byte)OverlayTiles.Shrouded;
                    break;
                case WorldTileState.Visible:
                    Overlay[x, y] = (byte)OverlayTiles.Visible;
                    break;
                }
            }
        }
        // Reconnects each proxy to its town. TownSlot starts at 1, like the building indices in
        // AddTown, while Proxies is indexed from 0.
        foreach (var o in Objects) {
            if (o is TownProxy) {
                TownProxy tp = o as TownProxy;
                tp.Town.Proxies[tp.TownSlot - 1] = tp;
            }
        }
    }

    /// <summary>
    /// Creates a town and paints its tile and neighbours with the type's base terrain. Each proxy
    /// tile gets a TownProxy object and an empty lot building, with building indices counting from
    /// 1.
    /// </summary>
    private Town AddTown(WorldTownType townType, Point townPos, bool outpost)
    {
        Town town = WorldObject.CreateObject(townType, townPos) as Town;
        AddObject(town);

        // Paint the terrain
        Terrain[townPos] = (byte)townType.BaseTerrain;

        int buildingIndex = 0;
        List<Point> proxyPoints = Terrain.Neighbours(townPos);
        // Outposts keep water neighbours as water and only get proxies on neighbours with a larger
        // Y than the town. The home town paints every neighbour and gets a proxy on each one.
        if (outpost) {
            foreach (var pp in proxyPoints) {
                if (Terrain[pp] != (byte)TerrainType.Water)
                    Terrain[pp] = (byte)townType.BaseTerrain;
            }
            proxyPoints.RemoveAll(p => p.Y <= townPos.Y);
        } else {
            foreach (var pp in proxyPoints) {
                Terrain[pp] = (byte)townType.BaseTerrain;
            }
        }

        // Proxy tiles are painted again inside this loop. An outpost's water neighbour with a
        // larger Y is still a proxy point, so it becomes base terrain here.
        foreach (var pp in proxyPoints) {
            var tpType = WorldObjectType.FindType("TownProxy");
            AddObject(WorldObject.CreateObject(tpType, pp));

            town.ConstructBuilding(BuildingType.FindType("EmptyLot"), buildingIndex + 1);
            Terrain[pp] = (byte)townType.BaseTerrain;
            buildingIndex++;
        }

        return town;
    }

    /// <summary>
    /// Starts a new overlay, then raises radius 1 to Owned around each owned town and each party's
    /// vision radius to Visible. RemoveShroud never lowers a tile, so tiles already Owned stay
    /// Owned when parties are revealed after the towns.
    /// </summary>
    private void InitializeOverlay()
    {
        Overlay = new TileMap(Width, Height);
        foreach (var town in Towns) {
            if (town.Owned)
                RemoveShroud(town.Position, 1, true);
        }
        foreach (var wp in Parties) {
            RemoveShroud(wp.Position, wp.VisionRadius, false);
        }
        CalculateOutline();
    }

    /// <summary>
    /// Shrouded tiles count as visible; only Hidden returns false. The index x + Width * y is the
    /// flat layout TileState uses everywhere.
    /// </summary>
    public bool IsTileVisible(Point p)
    {
        return TileState[p.X + Width * p.Y] != (byte)WorldTileState.Hidden;
    }

    /// <summary>
    /// Raises the centre to Owned or Visible only if it is lower, and keeps TileState in step,
    /// writing Visible in both cases. Radius 0 also turns Hidden neighbours into Shrouded; a larger
    /// radius recurses into every neighbour with radius - 1. With radius 1, the centre and its
    /// neighbours become visible and their hidden neighbours become shrouded. Tiles are revisited
    /// once per path, so the work grows quickly with radius.
    /// </summary>
    public void RemoveShroud(Point center, int radius, bool owned)
    {
        if (Overlay[center] < (owned ? (byte)OverlayTiles.Owned : (byte)OverlayTiles.Visible)) {
            Overlay[center] = owned ? (byte)OverlayTiles.Owned : (byte)OverlayTiles.Visible;
            TileState[center.X + Width * center.Y] = (byte)WorldTileState.Visible;
        }

        if (radius == 0) {
            foreach (Point neighbor in Overlay.Neighbours(center)) {
                if (Overlay[neighbor] == (byte)OverlayTiles.Hidden){
                    Overlay[neighbor] = (byte)OverlayTiles.Shrouded;
                    TileState[neighbor.X + Width * neighbor.Y] = (byte)WorldTileState.Shrouded;
                }
            }
        }
        else {
            foreach (Point neighbor in Overlay.Neighbours(center)) {
                RemoveShroud(neighbor, radius - 1, owned);
            }
        }
    }

    public void CalculateOutline()
    {
    }

    public Point FindEmptyTile(Point closeTo, int distance)
    {
        return FindEmptyTile(closeTo, distance, false);
    }
    /// <summary>
    /// Starts at a random point on a circle of radius distance around closeTo. It then walks
    /// randomly by -1 to 1 on each axis until it reaches a tile on the map that no object in
    /// Objects occupies and that is not water unless allowWater is set. Each time the walk leaves
    /// the map, it restarts on a circle one tile larger. With distance 3 and angle 0, sin is 0 and
    /// cos is 1, so the first try is (closeTo.X, closeTo.Y + 3).
    /// </summary>
    public Point FindEmptyTile(Point closeTo, int distance, bool allowWater)
    {
        int xmod = distance;
        int ymod = xmod;

        float ang = UnityEngine.Random.value * Mathf.PI * 2.0f;
        float x = Mathf.Sin(ang) * xmod;
        float y = Mathf.Cos(ang) * ymod;
        Point point = new Point(closeTo.X + (int)x, closeTo.Y + (int)y);

        Point result = point;
        while (!Tiles.IsPointValid(result) || (!allowWater && Terrain[result] == (byte)TerrainType.Water) ||
            Objects.FindIndex(o => o.Position == result) != -1) {
            result += new Point(UnityEngine.Random.Range(-1,2), UnityEngine.Random.Range(-1, 2));
            if (!Tiles.IsPointValid(result)) {
                ymod++;
                xmod++;
                ang = UnityEngine.Random.value * Mathf.PI * 2.0f;
                x = Mathf.Sin(ang) * xmod;
                y = Mathf.Cos(ang) * ymod;
                point = new Point(closeTo.X + (int)x, closeTo.Y + (int)y);
                result = point;
            }
        }

        return result;
    }

    /// <summary>
    /// Defers joining Objects until NextTurn has finished looping over it, because adding to a List
    /// during its foreach would throw. Only another pending spawn at the same position is rejected,
    /// and that returns null. The tile is claimed in ObjectLayer at once, so the later AddObject
    /// finds this same object there and accepts it.
    /// </summary>
    public WorldObject SpawnObject(WorldObject wo)
    {
        if (m_newObjects.Find(w => w.Position == wo.Position) != null) {
            Debug.LogWarning("Spawning two objects at same point " + wo.Position + " : " + wo + " : " + ObjectLayer[wo.Position.X, wo.Position.Y]);
            return null;
        }

        ObjectLayer[wo.Position.X, wo.Position.Y] = wo;

        m_newObjects.Add(wo);
        return wo;
    }

    /// <summary>
    /// Rejects an object whose tile holds a different object, logging an error and returning null.
    /// The same object already sitting in the layer is accepted, which is how pending spawns get
    /// added.
    /// </summary>
    public WorldObject AddObject(WorldObject wo)
    {
        if (ObjectLayer[wo.Position.X, wo.Position.Y] != null && wo != ObjectLayer[wo.Position.X, wo.Position.Y]) {
            Debug.LogError("Creating two objects at same point " + wo.Position + " : " + wo + " : " + ObjectLayer[wo.Position.X, wo.Position.Y]);
            return null;
        }

        ObjectLayer[wo.Position.X, wo.Position.Y] = wo;
        Objects.Add(wo);
        return wo;
    }

    /// <summary>
    /// Clears the tile at the object's current Position. The object must therefore still be
    /// registered at that Position in ObjectLayer for the right tile to be freed.
    /// </summary>
    public void RemoveObject(WorldObject wo)
    {
        ObjectLayer[wo.Position.X, wo.Position.Y] = null;
        Objects.Remove(wo);
    }

    /// <summary>
    /// Does not check cost or terrain. It reveals the party's vision around the new tile before
    /// telling the quest manager.
    /// </summary>
    void MoveTo(WorldParty wp, Point position)
    {
        wp.Position = position;
        RemoveShroud(wp.Position, wp.VisionRadius, false);

        QuestManager.PartyMoved(wp, position);
    }

    // returns true if anything moved
    public bool MoveParties()
    {
        // MoveParty is called before the ||, so every party takes its step even after another
        // returned true. The result is true when at least one party moved and still has path left.
        bool result = false;
        foreach (var wp in Parties) {
            result = MoveParty(wp) || result;
        }
        return result;
    }

    /// <summary>
    /// The cost depends on the tile being left: from water the water table applies, otherwise the
    /// land table, each indexed by the destination terrain. Water to grass costs 6, grass to water
    /// costs 6 and grass to hills costs 3.
    /// </summary>
    public int GetMovementCost(Point from, Point to)
    {
        var ft = (TerrainType)Terrain[from];
        var tt = (TerrainType)Terrain[to];
        if (ft == TerrainType.Water)
            return TileCostsWater[(int)tt];
        return TileCosts[(int)tt];
    }

    /// <summary>
    /// Path[0] is the party's current tile and Path[1] the next step. The party can move when its
    /// remaining points cover that step's cost.
    /// </summary>
    public bool CanMoveThisTurn(WorldParty wp)
    {
        if (wp.Path != null) {
            Point nextPoint = wp.Path.Path[1];
            int cost = GetMovementCost(wp.Position, nextPoint);
            if (wp.MovementPoints >= cost) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes at most one step per call. With 6 points going grass, forest, grass: the first step
    /// costs 3, leaving 3, and the second costs 2, leaving 1. A further grass step needs 2, so it
    /// waits until NextTurn refills the points.
    /// </summary>
    public bool MoveParty(WorldParty wp)
    {
        if (wp.Path != null) {
            Point nextPoint = wp.Path.Path[1];
            int cost = GetMovementCost(wp.Position, nextPoint);

            // moves to the next point on the path if it has the movement points
            // if the path ends then the path is nulled
            // otherwise returns true so the party can keep moving along the path
            if (wp.MovementPoints >= cost) {
                wp.MovementPoints -= cost;
                // Dropping the old head makes the new tile Path[0] again. When only that one point
                // remains the path is finished and nulled, and false is returned even though the
                // party moved.
                wp.Path.Path.RemoveAt(0);
                MoveTo(wp, wp.Path.Path.First());
                if (wp.Path.Path.Count == 1) {
                    wp.Path = null;
                }
                else {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clears alert events, then advances quests, objects and events, adds pending spawns, fades
    /// visible fog, refreshes parties, collects resources from owned tiles and re-owns town
    /// surroundings. Spawns are added only after the objects loop, so that loop never sees Objects
    /// change.
    /// </summary>
    public void NextTurn()
    {
        Game.World.Events.RemoveAll((WorldEvent e) => { return e.Type == WorldEventType.Alert; });

        // Runs on turns 0, 10, 20 and so on, since it checks before the increment.
        if (Turn % 10 == 0) {
            GoogleAnalytics.LogEvent("turn", Turn.ToString());
        }

        Turn++;

        QuestManager.NextTurn();

        // Dead objects free their tile here and are dropped from Objects in one pass after the
        // loop, because removing inside the foreach would throw.
        foreach (WorldObject wo in Objects) {
            wo.NextTurn();
            if (!wo.Alive) {
                ObjectLayer[wo.Position.X, wo.Position.Y] = null;
            }
        }
        Objects.RemoveAll(wo => !wo.Alive);

        foreach (WorldEvent we in Events) {
            we.NextTurn();
        }
        Events.RemoveAll(e => e.State == WorldEventState.Resolved);

        foreach (WorldObject wo in m_newObjects) {
            AddObject(wo);
        }
        m_newObjects.Clear();

        // Visible fades to Shrouded every turn while Owned stays; the party and town reveals below
        // raise what is still seen. TileState is left unchanged by this fade.
        for (int y = 0; y < Height; ++y) {
            for (int x = 0; x < Width; ++x) {
                if (Overlay[x, y] == (byte)OverlayTiles.Visible)
                    Overlay[x, y] = (byte)OverlayTiles.Shrouded;
            }
        }

        foreach (var wp in Parties) {
            wp.MovementPoints = wp.MaxMovementPoints;

            foreach (var m in wp.Party.ActiveMembers) {
                foreach (var s in m.Skills) {
                    if (s is PassiveWorldSkill) {
                        (s as PassiveWorldSkill).NextWorldTurn(wp);
                    }
                }
            }
            
            // regenerate
            float healRateDiv = 8.0f;
            // The heal divisor starts at 8. It is multiplied by 0.75 for every temple in every
            // owned town, and by 0.5 if the party stands on an owned town. One owned town with two
            // temples, with the party on it, gives 8 × 0.75 × 0.75 × 0.5 = 2.25, so MaxHP 90 heals
            // 40 per turn. With no temples and away from towns, 90/8 truncates to 11.
            int numTemples = 0;
            foreach (var town in Towns) {
                if (town.Owned) {
                    numTemples = town.Buildings.Sum(b => b is BuildingTemple ? 1 : 0);
                    for (int i = 0; i < numTemples; ++i)
                        healRateDiv *= 0.75f;

                    if (town.Position == wp.Position)
                        healRateDiv *= 0.5f;
                }
            }
            
            // Only living members heal, and HP and MP are clamped to the range 0 to their maximum.
            foreach (var m in wp.Party.LivingMembers) {                
                m.Stats.HP = Mathf.Clamp(m.Stats.HP + (int)(m.Stats.MaxHP / healRateDiv), 0, m.Stats.MaxHP);
                m.Stats.MP = Mathf.Clamp(m.Stats.MP + (int)(m.Stats.MaxMP / healRateDiv), 0, m.Stats.MaxMP);
            }
            RemoveShroud(wp.Position, wp.VisionRadius, false);
        }
        
        // Every tile at Owned or above adds its terrain's TerrainValues entry to the shared
        // Resources each turn.
        int ownedTiles = 0;
        for (int y = 0; y < Tiles.Height; ++y) {
            for (int x = 0; x < Tiles.Width; ++x) {
                Point p = new Point(x, y);
                if (Overlay[p] >= (byte)OverlayTiles.Owned) {
                    Resources += TerrainValues[Terrain[p]];
                    ownedTiles++;
                }
            }
        }

        // Done last, so town surroundings end the turn as Owned after the fade and the party
        // reveals.
        foreach (var town in Towns) {
            if (town.Owned)
                RemoveShroud(town.Position, 1, true);
        }
    }

    /// <summary>
    /// Adds one pending void every 20th turn, Turn 0 included. Pending voids go on random tiles
    /// whose display index is not 255 and that hold no Town or TownProxy. At most as many voids are
    /// placed as there are candidate tiles.
    /// </summary>
    void UpdateVoid()
    {
        int scaleFactor = 20;
        if (Turn % scaleFactor == 0) {
            // spawn void at a certain rate

            SpawnVoid();
        }

        if (m_numVoidsToSpawn > 0) {
            List<Point> emptyPoints = new List<Point>();
            for (int y = 0; y < Tiles.Height; ++y) {
                for (int x = 0; x < Tiles.Width; ++x) {
                    Point p = new Point(x, y);
                    if (Tiles[p] == 255)
                        continue;

                    var occupant = ObjectLayer[x, y];
                    if (occupant is Town || occupant is TownProxy)
                        continue;

                    emptyPoints.Add(p);
                }
            }

            int numVoidsToSpawn = Mathf.Min(m_numVoidsToSpawn, emptyPoints.Count);
            var voidType = WorldObjectType.FindType("Void");
            for (int i = 0; i < numVoidsToSpawn; ++i) {
                // Points are drawn with replacement, so the same tile can be picked twice. Any
                // occupant there, including a void placed earlier in this loop, is marked dead and
                // its tile cleared so AddObject accepts the new void. Dead objects leave Objects
                // on the next NextTurn.
                Point p = RandomEx.FromArray(emptyPoints);

                // remove the old void objects
                var objAtPoint = ObjectLayer[p.X, p.Y];
                if (objAtPoint != null) {
                    objAtPoint.Alive = false;
                    ObjectLayer[p.X, p.Y] = null;
                }

                // spawn a new void object
                AddObject(WorldObject.CreateObject(voidType, p));
            }

            m_numVoidsToSpawn = 0;
        }
    }

    /// <summary>
    /// Owns one more tile next to the owned area. It gathers the neighbours of owned tiles that are
    /// not owned yet and raises a random one to Owned with radius 0, which also shrouds that tile's
    /// hidden neighbours. Nothing happens when every tile is owned or no border tile exists.
    /// </summary>
    void ExpandBorders()
    {
        HashSet<Point> owned = new HashSet<Point>(Tiles.TileLocations.Where(t => Overlay[t] >= (byte)OverlayTiles.Owned));
        HashSet<Point> unexplored = new HashSet<Point>();
        if (owned.Count < Width * Height) {
            // find all tiles next to owned tiles
            foreach (var ownedTile in owned) {
                foreach (var borderTile in Tiles.Neighbours(ownedTile)) {
                    unexplored.Add(borderTile);
                }
            }
            // remove all that are already owned
            unexplored.RemoveWhere(p => owned.Contains(p));

            var exploreArray = unexplored.ToArray();
            if (exploreArray.Count() > 0) {
                // sort by neighbour count (currently the same for every tile)
                int[] neighbourCounts = Array.ConvertAll(exploreArray, p => 1);
                // Every count is 1, so the sort keeps them all equal and the while loop counts
                // every entry. The pick is therefore uniform over all border tiles.
                Array.Sort<int, Point>(neighbourCounts, exploreArray);

                int index = 0;
                int count = 0;
                while (index < neighbourCounts.Length && neighbourCounts[index] <= neighbourCounts[0]) {
                    count++;
                    index++;
                    // this point will end at the last element with the same sort as this one
                }
                // pick a random one from the ones with the same sort as the first
                index = UnityEngine.Random.Range(0, count);
                RemoveShroud(exploreArray[index], 0, true);

                CalculateOutline();
            }
        }
    }

    /// <summary>
    /// Returns the object on that tile, or null. Pending spawns are included, since SpawnObject
    /// claims the tile at once.
    /// </summary>
    public WorldObject FindObject(Point pos)
    { 
        return ObjectLayer[pos.X, pos.Y];
    }

    /// <summary>
    /// Returns the first party on the tile, or null. Several parties can share a tile; FindParties
    /// returns all of them.
    /// </summary>
    public WorldParty FindParty(Point pos)
    {
        return Parties.Find(wp => wp.Position == pos);
    }

    public List<WorldParty> FindParties(Point pos)
    {
        return Parties.Where(wp => wp.Position == pos).ToList();
    }

    /// <summary>
    /// Clears any old path first. An adjacent destination gets a direct two-point path with no cost
    /// check; farther ones go through Pather, using the cost table chosen by the start tile's
    /// terrain. Returns false when the party is already at dest or when Pather gives null.
    /// </summary>
    public bool RoutePartyTo(WorldParty party, Point dest)
    {
        party.Path = null;
        if (party.Position != dest) {
            if (Tiles.IsNeighbour(party.Position, dest))
            {
                party.Path = new WorldPath();
                party.Path.Path.Add(party.Position);
                party.Path.Path.Add(dest);
            }
            else
            {
                // specify which tile costs to use based on terrain at start point
                var costs = (Terrain[party.Position] == (byte)TerrainType.Water) ? TileCostsWater : TileCosts;
                party.Path = Pather.GetPath(party.Position, dest, costs);
            }
        }
        return party.Path != null;
    }

    /// <summary>
    /// Gives the party the lowest index no other party uses; with 0, 1 and 3 taken it gets 2. Six
    /// movement points allow three grass steps per turn.
    /// </summary>
    public WorldParty AssembleParty(Party party, Point position)
    {
        WorldParty wp = new WorldParty(position, party);
        int index = 0;
        while (Parties.Find(p => p.Index == index) != null)
            index++;
        wp.Index = index;
        wp.SetIcons();
        wp.MovementPoints = 6;
        wp.MaxMovementPoints = 6;
        Parties.Add(wp);

        return wp;
    }

    /// <summary>
    /// The town takes the party's members before the reference is cleared and the world party is
    /// removed.
    /// </summary>
    public void DisassembleParty(WorldParty worldParty, Town town)
    {
        town.DisassembleParty(worldParty.Party);
        worldParty.Party = null;
        Parties.Remove(worldParty);
    }

    /// <summary>
    /// Removes the party from the world without handing its members to a town.
    /// </summary>
    public void DestroyParty(WorldParty worldParty)
    {
        Parties.Remove(worldParty);
    }

    /// <summary>
    /// Only counts a request; UpdateVoid places the void and resets the count.
    /// </summary>
    public void SpawnVoid()
    {
        m_numVoidsToSpawn++;
    }
    #region Members
    /// <summary>
    /// Objects spawned during a turn. They are already in ObjectLayer but join Objects only at the
    /// end of NextTurn.
    /// </summary>
    List<WorldObject> m_newObjects;
    /// <summary>
    /// Pending void count, raised by SpawnVoid and reset to 0 once UpdateVoid has placed the voids.
    /// </summary>
    int m_numVoidsToSpawn;
    #endregion

    #region Properties
    /// <summary>
    /// Display atlas index per tile, built from Terrain by GetTileBinding; 255 marks void.
    /// </summary>
    public TileMap Tiles;
    /// <summary>
    /// Game terrain as TerrainType bytes, read for movement costs, resources and outpost weights.
    /// </summary>
    public TileMap Terrain;
    /// <summary>
    /// Flat per-tile fog holding WorldTileState values, indexed x + Width * y. PostLoadSetup
    /// rebuilds Overlay from it.
    /// </summary>
    public byte[] TileState;
    /// <summary>
    /// One object per tile. It must match the Positions of everything in Objects plus the pending
    /// spawns.
    /// </summary>
    public WorldObject[,] ObjectLayer;
    /// <summary>
    /// Per-tile OverlayTiles values, rebuilt by InitializeOverlay and PostLoadSetup.
    /// </summary>
    private TileMap Overlay;
    public byte[] TileCosts;
    public byte[] TileCostsWater;
    public PathFinder Pather;

    public int Turn;

    public GameWorldSettings GenerationSettings;

    public List<WorldObject> Objects;
    public List<WorldEvent> Events;
    public List<WorldParty> Parties;
    public TownResources Resources;
    /// <summary>
    /// Resources gained each turn per owned tile, indexed by TerrainType. The constructor sets them
    /// all to empty TownResources.
    /// </summary>
    public TownResources[] TerrainValues;
    #endregion
}

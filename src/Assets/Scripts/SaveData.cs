/*
 * Holds a snapshot of the game for XML serialization and moves it to and from the live game state.
 * GetGameState copies fame, stats, inventory, world, quests and mode out of the static Game and
 * QuestManager. SetGameState builds a fresh World, restores the same fields, rebuilds tiles from
 * terrain, and in Adventure mode reopens the saved dungeon with the saved parties. Parties in a
 * dungeon are stored as indexes into WorldParties, so that list must come back in the order it was
 * saved.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class SaveData
{
    /// <summary>
    /// Current save format number; each new SaveData copies it into DataVersion, which is written
    /// out with the rest of the fields.
    /// </summary>
    public static int Version = 5;
    public int DataVersion = Version;

    public int Fame;
    public int FameLv;

    public GameStats GameStats;
    public GameMode CurrentGameMode;

    // dungeon position
    public Point CurrentDungeonPosition;

    public List<int> ActiveParties;
    public int ActiveParty;
    public List<string> Inventory;

    public GameWorldSettings WorldSettings;
    public int WorldTurn;
    public TownResources WorldResources;
    public TileMap WorldTerrain;
    public byte[] WorldTileState;
    public WorldObjectList WorldObjects;
    /// <summary>
    /// Lists the concrete event types so XmlSerializer can write and read NotificationWorldEvent
    /// entries under their own element name inside this list.
    /// </summary>
    [XmlArrayItem("NotificationWorldEvent", typeof(NotificationWorldEvent))]
    [XmlArrayItem("WorldEvent", typeof(WorldEvent))]
    public List<WorldEvent> WorldEvents;
    public List<WorldParty> WorldParties;

    public QuestList Quests;

    public void GetGameState()
    {
        this.Fame = Game.Fame;
        this.FameLv = Game.FameLv;

        // The inventory is stored as the strings from PartyInventory.Serialize and turned back
        // into items by Deserialize on load.
        this.Inventory = Game.Inventory.Serialize();
        this.GameStats = Game.Stats;

        this.WorldSettings = Game.World.GenerationSettings;
        this.WorldTurn = Game.World.Turn;
        this.WorldResources = Game.World.Resources;
        this.WorldTerrain = Game.World.Terrain;
        this.WorldTileState = Game.World.TileState;
        this.WorldObjects = new WorldObjectList { WorldObjects = Game.World.Objects };
        this.WorldEvents = Game.World.Events;
        this.WorldParties = Game.World.Parties;
        this.Quests = new QuestList { Quests = QuestManager.Instance.Quests };

        this.CurrentGameMode = Game.CurrentMode;

        // Outside Adventure mode, ActiveParties stays null and ActiveParty stays 0.
        if (this.CurrentGameMode == GameMode.Adventure)
        {
            this.ActiveParties = new List<int>();
            this.ActiveParty = -1;
            
            foreach(Transform t in Dungeon.Instance.Players)
            {
                var party = t.GetComponent<PartyComponent>().Party;
                // Each dungeon party is matched by reference against the saved WorldParties list;
                // FindIndex gives -1 when no entry matches.
                var index =  this.WorldParties.FindIndex(wp => wp.Party == party);
                this.ActiveParties.Add(index);
                // this is the active party
                if(t.GetComponent<PlayerHud>().enabled)
                {
                    // If no player has an enabled PlayerHud, ActiveParty keeps the -1 set above.
                    this.ActiveParty = index;
                }
            }
            
            // save the current position
            this.CurrentDungeonPosition =  Dungeon.Instance.WorldPosition;
        }
    }

    public void SetGameState()
    {
        // create a stub world instance
        Game.World = new World();
        Game.LoadGame(this);

        // restore world state
        Game.World.GenerationSettings = WorldSettings;
        Game.World.Turn = WorldTurn;
        Game.World.Resources = WorldResources;
        Game.World.TileState = this.WorldTileState;
        Game.World.Terrain = WorldTerrain;
        // Tiles is not part of the save; it is rebuilt by passing each terrain byte through the
        // tile binding for the current world textures.
        Game.World.Tiles = TileMap.RemapTiles(WorldTerrain, Game.World.GetTileBinding(FlowController.Instance.WorldTextures));
        Game.World.Parties = WorldParties;
        Game.World.Objects = WorldObjects.WorldObjects;
        Game.World.Events = WorldEvents;

        // restore inventory
        Game.Inventory = new PartyInventory();
        Game.Inventory.Deserialize(this.Inventory);

        // recreate the quest manager
        QuestManager.Instance = new QuestManager();
        QuestManager.Instance.Quests = this.Quests.Quests;

        // PostLoadSetup runs only once the world, inventory and quests have all been restored.
        Game.World.PostLoadSetup();

        if (this.CurrentGameMode == GameMode.Adventure)
        {

            // find the dungeon object at the saved position            
            var dungeon = Game.World.Objects.Find(wo => (wo is DungeonWorldObject) && (wo.Position == this.CurrentDungeonPosition)) as DungeonWorldObject;

            // find the matching parties
            var parties = new List<WorldParty>();

            // Each saved index selects the party at that position in WorldParties, the same list
            // just assigned to Game.World.Parties.
            foreach(int i in this.ActiveParties)
            {
                WorldParty p = this.WorldParties[i];
                parties.Add(p);
            }
            
            // get ready to go back in to it
            WorldUI worldUI = GameObject.Find("WorldUI").GetComponent<WorldUI>();
            // ActiveParty is passed as it was saved, an index into WorldParties, not a position
            // within parties.
            worldUI.LoadDungeon(parties, this.ActiveParty, dungeon);
        }

        // The mode is set last, after any dungeon has been loaded.
        Game.SetMode(CurrentGameMode);
    }

    /// <summary>
    /// Gives each derived WorldObject type its own element name so XmlSerializer recreates the
    /// right subclass on load; a new subclass stored in this list needs its own XmlElement entry
    /// here.
    /// </summary>
    public class WorldObjectList
    {
        [XmlElement("ForgeWorldObject", typeof(ForgeWorldObject))]
        [XmlElement("MonsterWorldObject", typeof(MonsterWorldObject))]
        [XmlElement("TrainerWorldObject", typeof(TrainerWorldObject))]
        [XmlElement("TownProxy", typeof(TownProxy))]
        [XmlElement("CapturableTown", typeof(CapturableTown))]
        [XmlElement("ThievesGuildWorldObject", typeof(ThievesGuildWorldObject))]
        [XmlElement("InteractiveWorldObject", typeof(InteractiveWorldObject))]
        [XmlElement("VoidWorldObject", typeof(VoidWorldObject))]
        [XmlElement("QuestWorldObject", typeof(QuestWorldObject))]
        [XmlElement("CrystalTowerWorldObject", typeof(CrystalTowerWorldObject))]
        [XmlElement("MineWorldObject", typeof(MineWorldObject))]
        [XmlElement("DungeonWorldObject", typeof(DungeonWorldObject))]
        [XmlElement("TreasureWorldObject", typeof(TreasureWorldObject))]
        [XmlElement("Town", typeof(Town))]
        public List<WorldObject> WorldObjects;
    }

    /// <summary>
    /// Does the same for the quest subclasses, with one element name per quest type.
    /// </summary>
    public class QuestList
    {
        [XmlElement("TimedWorldQuest", typeof(TimedWorldQuest))]
        [XmlElement("MultiStageQuest", typeof(MultiStageQuest))]
        [XmlElement("WorldQuest", typeof(WorldQuest))]
        [XmlElement("MultiPhaseQuest", typeof(MultiPhaseQuest))]
        [XmlElement("Quest", typeof(Quest))]
        public List<Quest> Quests;
    }
}

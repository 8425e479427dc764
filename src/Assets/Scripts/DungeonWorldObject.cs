/*
 * Handles a world-map dungeon entrance: its generation, entry, exit and save data. The constructor
 * rolls Seed, Level (from distance to the first town) and a tower count. BeginInteraction checks
 * entry rules and shows a dialog. Its "Enter" choice runs SelectPartyAndEnterDungeon, then
 * EnterDungeon, then BuildDungeon, and switches the game to Adventure mode. DungeonExited marks
 * the dungeon cleared on completion and otherwise caches its XML state for the next entry.
 * NextTurn spawns monsters next to the entrance and reopens cleared dungeons after ClearTime.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;


public class DungeonWorldObject : WorldObject
{
    /// <summary>
    /// Index into Game.World.Parties of the party inside; -1 means nobody is inside, and
    /// AdventureEnded then does nothing.
    /// </summary>
    public int ActiveParty = -1;	
	/// <summary>
	/// Averaged level of the interacting party; -1 hides the Risk line in Description.
	/// </summary>
	protected int m_interactingLevel = -1;
	
	public int Seed;
	public int Level;
	public int NumTowers;
	public int SpawnCount;
	public bool Cleared;
	public bool DestroyOnExit;
	public int TurnCleared;
	public int TurnCreated;

	protected bool m_interacting;
	protected bool m_enoughHeroes;
	
	// Dungeon state	
	string m_dungeonState;	
	Dungeon m_dungeon;
	List<WorldParty> m_parties;
		
	public DungeonWorldObject()
	{				 
	}
	
	public DungeonWorldObject(WorldObjectType type, Point pos) : base(type, pos)
	{
		Cleared = false;
		Seed = Random.Range(0, int.MaxValue);
		Level = CalculateLevelFromDistance(Position) + DungeonType.DifficultyAdjustment;
		// Random.Range with ints excludes the maximum, so the +1 lets maxTowers be rolled.
		NumTowers = Random.Range(DungeonType.Style.Settings.towers, DungeonType.Style.Settings.maxTowers+1);
	}
		
	protected WorldDungeonType DungeonType
	{
		get
		{
			return (WorldDungeonType) Type;
		}
	}

	public static int CalculateLevelFromDistance(Point p, int distanceFactor, int distribution)
	{
		// Worked example: a distance of 10 becomes 9, a jitter of +1.2 gives 10.2, and 10.2 / 3
		// truncates to level 3. Negative results clamp to 0.
		var distance = Mathf.Sqrt(PointEx.DistanceSqr(Game.World.Towns.First().Position, p));

		distance -= 1; // so the closest dungeons are Level 0

		distance += (Random.value*2-1) * distribution;

		var level = (int) (distance / distanceFactor);			

		return Mathf.Max(0, level);
	}

	public static int CalculateLevelFromDistance(Point p)
	{
		return CalculateLevelFromDistance( p, 3, 2 );
	}


	protected virtual void BuildDungeon()
	{	
		TurnCreated = Game.World.Turn;
		Dungeon dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
		WorldDungeonType type = Type as WorldDungeonType;
		dungeon.Seed = Seed;
		dungeon.Level = Level;
		dungeon.Style = type.Style;
		dungeon.WorldPosition = Position;

		if (m_dungeonState == null)
		{
			dungeon.BuildDungeon(NumTowers);

		}
		else
		{
			using (var reader = new StringReader(m_dungeonState))
			{
				var xr = new XmlTextReader(reader);
				// No external XML resources are resolved while the saved state is loaded.
				xr.XmlResolver = null;
				
				dungeon.LoadDungeon(xr);
			}
		}
		
		m_dungeon = dungeon;
	}

	public override bool WantInteraction(WorldParty party)
	{
		return true;
	}
	
	public string GetDangerLevel(int level, int partyLevel)
	{
		// Example: dungeon level 5 against party level 3 gives difficulty 2, which is
		// "Challenging"; the "High" branch is reached only at exactly 1.
		int difficulty = level - partyLevel;
		
		if (difficulty < 0)
		{
			return "Low";
		}
		else if (difficulty == 0)
		{
			return "Moderate";
		}
		else if (difficulty <= 1)
		{
			return "High";
		}
		else if (difficulty <= 2)
		{
			return "Challenging";
		}
		else if (difficulty <= 4)
		{	
			return "Deadly";			
		}
		else
		{		
			return "Impossible";
		}
	}
	
	public override string Description
	{
		get
		{
			if (Cleared)
			{
				return DungeonType.ClearDescription;
			}
			else if (m_interacting)
			{
				return Type.Description + 
					"\n\nGoal   : " + MissionManager.GetMissionGoal(DungeonType.Mission) + 
					"\nDanger : " + string.Join("", Enumerable.Repeat("X", Level+1).ToArray()) +
					(m_interactingLevel == -1 ? string.Empty : "\nRisk   : " + GetDangerLevel(Level, m_interactingLevel) +
					(m_enoughHeroes ? string.Empty : "\n\nYou need " + NumTowers + " parties to enter"));	
			}
			else
			{
				return base.Description;
			}
		}
	}
			
	public override void BeginInteraction(WorldParty party)
	{
		base.BeginInteraction(party);	

		bool entrance = GetEntranceRequirements(party);
		
		// Clear entering party if restrictions are not met
		if (!entrance)
		{
			// With InteractingParty cleared, the Enter option below is never added, so the dialog
			// cannot start the dungeon.
			InteractingParty = null;
		}
		
		m_interactingLevel = -1;
		if (party != null)
		{
			// Integer division by 4 regardless of party size. Levels 3, 3, 4 and 2 give 3, while
			// two members at level 4 give 2.
			m_interactingLevel = party.Party.ActiveMembers.Sum(c => c.Level) / 4;
		}
		
		
		// Put up a dialog
		WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
		WorldObjectUI wui = UIManager.ShowDialog(ui.WorldObjectUI) as WorldObjectUI;
		wui.WorldObject = this;
				
		if (Cleared)
		{			
			// The cleared case appends a handler with +=, while the uncleared case replaces any
			// existing handler with =.
			wui.OnChoice += (string result) => 
			{
				m_interacting = false;
			};
		}
		else
		{
			// Format the OK button to enter or not
			wui.OnChoice = (string result) => 
			{
				if ("Enter" == result)
				{
					SelectPartyAndEnterDungeon();
				}
				else
				{
					m_interacting = false;
				}				
			};

			if (InteractingParty != null && m_enoughHeroes)
			{
				wui.Options = new string[] { "Leave", "Enter"};
				wui.Icons = new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok };
			}
		}

		m_interacting = true;
	}
	
	public void AdventureEnded(List<WorldParty> parties, AdventureResult result)
	{	
		if (ActiveParty != -1)	
		{	
			// Only the first party is passed on; DungeonExited uses m_parties to find defeated
			// parties.
			DungeonExited(parties[0], result);
		}		
	}
	
	public override bool Interact()
	{		
		// Toggle the world UI on and off
		WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
		ui.enabled = !m_interacting; 
		return !m_interacting;
	}
		
	public void EnterDungeon(List<WorldParty> parties,  int activeParty)
	{		
		m_parties = parties;
		
		// Create Dungeon
		BuildDungeon();
		
		// Set Parties		
		for (int i = 0; i < m_dungeon.NumTowers && i < parties.Count; i++)
		{
			m_dungeon.Players[i].gameObject.AddComponent("PartyComponent");
			m_dungeon.Players[i].GetComponent<PlayerHud>().Party = parties[i].Party;
			m_dungeon.Players[i].GetComponent<PartyComponent>().Party = parties[i].Party;
		}
		
		// Set Mission
		var mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
		mm.CurrentMission = ((WorldDungeonType)Type).Mission;
			
		// Set Adventure Type	
		TurnManager tm = GameObject.Find("AdventureManager").GetComponent<TurnManager>();	
		tm.AdventureType = AdventureType.Dungeon;
		
		// Game state
		Game.SetMode(GameMode.Adventure);
		
		// Setup UI for adventure
		foreach (Transform t in m_dungeon.Players)
		{
			// Enables the HUD only on the player controlled by the active world party.
			bool enable = t.GetComponent<PartyComponent>().Party == Game.World.Parties[activeParty].Party;
			t.GetComponent<PlayerHud>().enabled = enable;
		}
	}
	
	protected virtual bool GetEntranceRequirements(WorldParty party)
	{
		m_enoughHeroes = true;
		
		if (DungeonType.Style.Settings.towers > 1)
		{
			var parties = Game.World.FindParties(Position);
			
			// Deny party if not enough parties		
			if (parties.Count < NumTowers)
			{
				m_enoughHeroes = false;
			}
		}
		
		return m_enoughHeroes;
	}
		
	protected virtual void SelectPartyAndEnterDungeon()
	{
		var parties = Game.World.FindParties(Position);
		// Remove then Insert moves the interacting party to index 0 without duplicating it, so it
		// gets Players[0].
		parties.Remove(InteractingParty);
		parties.Insert(0, InteractingParty);
		ActiveParty = Game.World.Parties.IndexOf(InteractingParty);
			
		EnterDungeon(parties, ActiveParty);
	}
	
	public override void NextTurn()
	{
		base.NextTurn();
		
		// Increase rate based upon defensive towers in each town
		int spawn = DungeonType.SpawnRate;
		foreach (var town in Game.World.Towns)
		{
			var defense = town.Buildings.Sum((b) => b is BuildingGuardTower ? 1 : 0);
			spawn += defense * 15;
		}
		
		
		if (DungeonType.SpawnRate > 0 && 
			SpawnCount < DungeonType.SpawnMax &&
			!Cleared)
		{
			if ((Game.World.Turn + Seed) % spawn == 1)
			{
				// Slide it off the original dungeon
				var neighbours = Game.World.Terrain.Neighbours(Position);
				// Mountain tiles never receive monsters. If the randomly chosen tile is occupied,
				// that turn's spawn is skipped with no retry.
				neighbours.RemoveAll(p => Game.World.Terrain[p] == (byte)TerrainType.Mountains);
				
				if (neighbours.Count() > 0)
				{
					var target = RandomEx.FromArray(neighbours);					
					if (Game.World.FindObject(target) == null)
					{
						var type = WorldObjectType.FindType("Monster");					
						var monster = new MonsterWorldObject(type, target);									
						monster.Level = Level;
						monster.Creator = Position;
						Game.World.SpawnObject(monster);
						
						SpawnCount++;
												
						Debug.Log("(" + Game.World.Turn + ") MONSTER " + target);
					}						
				}
			}
		}
		
		// Clean up, reuse dungeon
		if (Cleared)
		{
			// Reopens after ClearTime turns. Level rises by 1 or 2, and the new Seed gives a new
			// layout, since completion already discarded the saved state.
			if (DungeonType.ClearTime > 0 && Game.World.Turn - TurnCleared > DungeonType.ClearTime)
			{
				Cleared = false; // reset
				Icon = 0; // flag icon
				Level = Level + Random.Range(1, 3);
				Seed = Seed+1;
			}
		}						
	}
	
	protected virtual void DungeonExited(WorldParty party, AdventureResult result)
	{
		m_interacting = false;
		ActiveParty = -1; // flag nobody in here
				
		if (result == AdventureResult.Completed)
		{
			Cleared = true;
			TurnCleared = Game.World.Turn;			
			Icon = Cleared ? 1 : 0; // flag icon								
			m_dungeonState = null;
			
			if (DestroyOnExit)
			{
				Game.World.RemoveObject(this);
			}
		}
		else
		{
			// remove party?
			if (result == AdventureResult.PartyDestroyed)
			{
				foreach (var p in m_parties)
				{
					// Only parties with no living members are removed; survivors stay on the map.
					if (p.Party.NumLivingMembers == 0)
					{
						Game.World.DestroyParty(p);
						MessageLog.AddMessage("Party defeated!", Color.red);								
					}
				}
			}
			
			
			// Keeps the unfinished dungeon so the next entry restores it through LoadDungeon
			// instead of regenerating it.
			SaveDungeonState(true);
		}
				
		// The dungeon is torn down on every exit. Afterwards WriteXml can only write the cached
		// m_dungeonState.
		m_dungeon.DestroyDungeon();
		m_dungeon = null;
		m_parties = null;
	}
		
	public override void ReadXml (XmlReader reader)
	{
		base.ReadXml (reader);
		
		// Fields must be read in exactly the order WriteXml writes them.
		Seed = reader.Read<int>();
		Level = reader.Read<int>();
		NumTowers = reader.Read<int>();
		SpawnCount = reader.Read<int>();
		Cleared = reader.Read<bool>();
		DestroyOnExit = reader.Read<bool>();
		TurnCleared = reader.Read<int>();
		TurnCreated = reader.Read<int>();
		ActiveParty = reader.Read<int>();		
		
		// A bool flag comes before the optional state text, matching WriteXml.
		bool hasState = reader.Read<bool>();
		if (hasState)
		{			
			m_dungeonState = reader.ReadContentAsString();
		}
	}
	
	public override void WriteXml (XmlWriter writer)
	{
		base.WriteXml (writer);		
		
		writer.Write(Seed);
		writer.Write(Level);
		writer.Write(NumTowers);
		writer.Write(SpawnCount);
		writer.Write(Cleared);
		writer.Write(DestroyOnExit);
		writer.Write(TurnCleared);
		writer.Write(TurnCreated);
		writer.Write(ActiveParty);
		// if we have an active dungeon, then save it otherwise, just write the last saved dungeon state
		bool hasState = (null != m_dungeon || m_dungeonState != null);
		writer.Write(hasState);
		if (hasState)
		{
			if (null != m_dungeon)
			{
				// While a dungeon is live, m_dungeonState is refreshed from it before writing, so
				// the save holds current progress.
				SaveDungeonState(false);
			}
			writer.WriteCData(m_dungeonState);
		}
	}
	
	void SaveDungeonState(bool saveStateOnly)
	{
		// Cache dungeon data
		using (var memory = new MemoryStream(128*1024))
		{
			// UTF8Encoding(false) writes no byte-order mark, so the decoded string has no leading
			// BOM character.
			var w = new XmlTextWriter(memory, new System.Text.UTF8Encoding(false));				
			
			w.Formatting = Formatting.Indented;
			w.IndentChar = ' ';
			w.Indentation = 3;
			
			m_dungeon.SaveDungeon(w, saveStateOnly);
						
			w.Flush();
			byte[] data = memory.ToArray();
			
			m_dungeonState = System.Text.Encoding.UTF8.GetString(data);
		}
				
		// Optimize space usage
		var dungeons = Game.World.Objects.Where((wo) => wo is DungeonWorldObject && ((DungeonWorldObject)wo).m_dungeonState != null);
		// When more than four dungeons hold cached state, the one with the lowest TurnCreated
		// loses it (possibly this one), and its Seed changes so its next entry generates a new
		// layout.
		if (dungeons.Count() > 4)
		{
			var oldest = dungeons.Aggregate((c, d) =>  (((DungeonWorldObject)c).TurnCreated < ((DungeonWorldObject)d).TurnCreated) ? c : d) as DungeonWorldObject;
			oldest.m_dungeonState = null;
			oldest.Seed += 1;
		}
	}
}

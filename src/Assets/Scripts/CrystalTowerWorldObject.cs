/*
 * Groups every crystal tower on the map into one shared dungeon. The first tower in
 * Game.World.Objects is the owner. New towers copy its Level and Seed, and building and exit
 * handling are passed on to it. After an exit, its cleared state is copied back to every tower.
 * Entry needs a party standing on each tower, and those parties are handed to the owner's
 * EnterDungeon in tower order. Towers start cleared and reopen only when the "Crystal Quest"
 * begins.
 */
using System.Linq;
using UnityEngine;

public class CrystalTowerWorldObject : DungeonWorldObject
{
	bool m_towersFull;
			
	public CrystalTowerWorldObject()	
	{
	}
	
	public CrystalTowerWorldObject(WorldObjectType type, Point pos) : base(type, pos)
	{
		// If no tower is in the list yet, this tower keeps the random Seed and distance-based
		// Level from the base constructor.
		var crystals = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
		
		// Share level etc with the first crystal tower
		if (crystals.Count() > 0)
		{
			var other = (CrystalTowerWorldObject) crystals.First();
			Level = other.Level;
			Seed = other.Seed;	
		}
		
		Cleared = true;
		
		// Clear by default
		Icon = 1;
	}
		
	protected override bool GetEntranceRequirements(WorldParty party)
	{
		var crystals = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
		// The first tower with no party on it fails the check. m_towersFull then stays false,
		// which makes Description show the all-towers message.
		m_towersFull = true;
		foreach (CrystalTowerWorldObject c in crystals)
		{
			var towerParty = Game.World.FindParty(c.Position);
			if (towerParty == null)	 
			{ 
				m_towersFull = false; 
				return false;
			}
		}
		
		// Once every tower is occupied, the base check still applies: for multi-tower styles it
		// counts the parties at this tower's own position against NumTowers.
		return base.GetEntranceRequirements(party);		 
	}
	
	protected override void SelectPartyAndEnterDungeon()
	{
		var crystals = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
		var parties = new System.Collections.Generic.List<WorldParty>();
		foreach (CrystalTowerWorldObject c in crystals)
		{
			var towerParty = Game.World.FindParty(c.Position);
			// parties[i] belongs to the i-th tower in list order, so EnterDungeon gives tower i's
			// party to dungeon player i.
			parties.Add(towerParty);
		}
		
		ActiveParty = Game.World.Parties.IndexOf(InteractingParty);
		NumTowers = crystals.Count();
		
		CrystalTowerWorldObject firstTower = (CrystalTowerWorldObject) crystals.First();
		// The owner's EnterDungeon calls its own BuildDungeon, and that sets its NumTowers to the
		// tower count before building.
		firstTower.EnterDungeon(parties, ActiveParty);
	}
	
	public override string Description
	{
		get
		{
			if (Cleared)
			{
				return Type.ClearDescription;
			}
			else if (m_interacting && !m_towersFull)
			{
				var towers = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
				string description = Type.Description + 
					"\n\nGoal   : " + MissionManager.GetMissionGoal(DungeonType.Mission) + 
					"\nDanger : " + string.Join("", Enumerable.Repeat("X", Level+1).ToArray()) +
					(m_interactingLevel == -1 ? string.Empty : "\nRisk   : " + GetDangerLevel(Level, m_interactingLevel));
					
				description += "\n\nAll " + Enumerable.Count(towers) + " towers must be climed together.";
				
			 	return description;								   			
			}
			else
			{
				return base.Description;
			}
		}
	}
		
	protected override void BuildDungeon()
	{		
	    var crystals = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
		NumTowers = crystals.Count();
		CrystalTowerWorldObject firstTower = (CrystalTowerWorldObject) crystals.First();
		// Only the owner runs the base build. The others forward to it, so all towers share one
		// generated or restored dungeon.
		if (this != firstTower)
		{
			firstTower.BuildDungeon();
		}
		else
		{
			base.BuildDungeon();
		}
	}
	
	protected override void DungeonExited(WorldParty party, AdventureResult result)
	{
	    var crystals = Game.World.Objects.Where(wo => wo is CrystalTowerWorldObject);
		CrystalTowerWorldObject firstTower = (CrystalTowerWorldObject) crystals.First();
		// For a non-owner tower, the owner does the clearing, saving and teardown, and this tower
		// only drops its own interaction flags.
		if (this != firstTower)
		{
			firstTower.DungeonExited(party, result);
			m_interacting = false;
			ActiveParty = -1;
		}
		else
		{
			base.DungeonExited(party, result);
		}
		
		// Update from first tower		
		foreach (CrystalTowerWorldObject c in crystals)
		{						  
			// Copies the owner's state to every tower so all icons and cleared flags match.
			c.Cleared = firstTower.Cleared;
			c.TurnCleared = firstTower.TurnCleared;
			c.Icon = firstTower.Icon;
		}

	}
	
	public override void QuestBegun(Quest q)
	{
		base.QuestBegun(q);
		
		if (q.Type.name == "Crystal Quest")
		{
			Icon = 0; // Flag
			Cleared = false;
		}
	}
}

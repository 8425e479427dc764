/*
 * Arena tab for a town building. It lists heroes at the town, both living members of parties
 * standing on its tile and the town's own heroes, and lets the player pay Cost to send one of them
 * alone into a generated dungeon. On completion the hero's arena skill is swapped for the next one
 * in ArenaSkills; on failure each hero is left with at least 1 HP. Either way the tab restores the
 * hero's party, the list and the UI, and tears down the dungeon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ArenaTab : BuildingTab
{
	List<Creature> m_activeHeroes;
    Party          m_party;
    Party          m_originalParty;
    Dungeon        m_dungeon;

    public DungeonStyle DungeonType;   
    public string       Description;
    public TownResources Cost;
    /// <summary>
    /// Ordered arena skills; a hero holding the last one is no longer listed.
    /// </summary>
    public Skill[]	ArenaSkills;

    void Start()
    {
        UpdateCharacterList();
    }

    /// <summary>
    /// Needs a TabbedBuildingUI parent, since the town comes from its building.
    /// </summary>
    void UpdateCharacterList()
    {
        TabbedBuildingUI tabIfAny = transform.parent.GetComponent<TabbedBuildingUI>();
        Town t = tabIfAny.Building.GetTown();

        m_activeHeroes = new List<Creature>();
        foreach (WorldParty p in Game.World.FindParties(t.Position))
        {
         	m_activeHeroes.AddRange(p.Party.LivingMembers);   
        }
		foreach(Creature c in t.Heroes)
			m_activeHeroes.Add(c);
		// Removes empty hero slots and heroes that already hold the final arena skill.
		m_activeHeroes.RemoveAll(h => h == null || h.Skills.Contains(ArenaSkills[ArenaSkills.Length-1]));
    }


    void OnGUI()
    {
        GameUI.Setup();
        Rect titleArea = GameUI.Label(160, GameUI.ButtonSpacing, Description, TextAlignment.Center);

        int iconWidth = 22;
        int profileWidth = (int)(GameUI.ProfileImageWidth + GameUI.ProfilePadding);
        int profileHeight = (int)(GameUI.ProfileImageHeight + GameUI.ProfilePadding + iconWidth);
        // Grid size is how many profile cells fit: columns from the tab width, rows from the
        // height left below the title.
        int columns = (int)(TabRegion.width / profileWidth);
        int rows = (int)((TabRegion.height - titleArea.yMax) / profileHeight);

        Rect grp = GameUI.CenterRect(columns * profileWidth, rows * profileHeight, TabRegion.width, TabRegion.height-titleArea.height-GameUI.ProfilePadding);
        grp.x += TabRegion.x;
        grp.y = titleArea.yMax + GameUI.ProfilePadding;

		GameUI.BeginGroup(grp);

        for (int row = 0; row < rows; ++row)
        {
            float yPos = row * profileHeight;
            for (int col = 0; col < columns; ++col)
            {
                // Cells are filled row by row; with 3 columns, row 1 col 2 maps to hero 5.
                int playerInd = col + columns * row;
                // Cells past the end of the list are drawn empty and disabled.
                Character c = (playerInd < m_activeHeroes.Count) ? (Character)m_activeHeroes[playerInd] : null;

                //raise,use,inspect,remove
                GameUI.ProfileButtonMode mode = (c != null) ? GameUI.ProfileButtonMode.Normal : GameUI.ProfileButtonMode.None;
                bool enabled = (c != null && Game.World.Resources >= Cost);

                float xPos = col * profileWidth;

                if (GameUI.DrawProfile(c, xPos, yPos, mode, enabled))
                {
                    // The original party is saved so ExitDungeon can give it back to the hero.
                    m_originalParty = c.Party;
                    // The hero goes in alone, in slot 0 of a new six-slot party.
                    m_party = new Party(6);
                    m_party.AddToParty(c, 0);
                    Game.World.Resources -= Cost;
                    EnterDungeon();
                    // The group is closed before the early return so Begin/End calls stay
                    // balanced.
                    GameUI.EndGroup();
                    return;
                }
                if (c != null)
                {
                    bool canAfford = Game.World.Resources >= Cost;
                    if (canAfford)
                        GUI.contentColor = Color.white;
                    else
                        GUI.contentColor = Color.red;

                    float resX = xPos + GameUI.ProfileWidth;
                    float resY = yPos + GameUI.ProfileHeight + 1;
                    GameUI.ShowWorldResources(Cost,resX,resY);
                    GUI.contentColor = Color.white;
                }
            }
		}

        GameUI.EndGroup();
    }

	void BuildDungeon(int level)
	{
		Dungeon dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
		// The seed depends only on the owner's position and the level, so the same arena and level
		// give the same layout.
		dungeon.Seed = (int)((WorldObject.Position.X*5463458053) + (WorldObject.Position.Y * 5915587277) + level);
		dungeon.Level = level;
		dungeon.Style = DungeonType;
		// (-1, -1) marks a dungeon with no world-map location.
		dungeon.WorldPosition = new Point(-1, -1);
		m_dungeon = dungeon;
		m_dungeon.BuildDungeon(1);
	}

	void EnterDungeon()
	{
		//find arena level, build dungeon based on level
		int arenaLevel = GetArenaLevel(m_party.ActiveMembers.First());
		// Each arena rank raises the dungeon by two levels: with no arena skill the level is 1,
		// with an arena skill of level 2 it is 5.
		int level = 1+(2*arenaLevel);
		BuildDungeon(level);
		
		// The player object gets a PartyComponent and HUD bound to the one-hero party.
		m_dungeon.Players[0].gameObject.AddComponent("PartyComponent");
		m_dungeon.Players[0].GetComponent<PlayerHud>().Party = m_party;

		m_dungeon.Players[0].GetComponent<PlayerHud>().enabled = true;
		m_dungeon.Players[0].GetComponent<PartyComponent>().Party = m_party;

		MissionManager missionManager = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
		missionManager.CurrentMission = MissionType.ClearMini;

		TurnManager manager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
		manager.AdventureType = IsTown? AdventureType.SoloDungeonTown : AdventureType.SoloDungeonWorld;
		// ExitDungeon runs when the adventure ends, in both outcomes.
		manager.OnEndAdventure = ExitDungeon;

		Game.SetMode(GameMode.Adventure);

		// The tab and its parent UI are hidden while the adventure runs.
		EnableUI(false);
		enabled = false;
	}

	int GetArenaLevel(Creature c)
	{
		// Uses the first skill whose name starts with "Arena"; its Level is the hero's arena rank,
		// and 0 means none.
		Skill found = c.Skills.Find(s => s.Name.StartsWith("Arena"));
		if(null == found)
			return 0;
		else
			return found.Level;
	}

	void ExitDungeon(AdventureResult result)
	{
		if(result == AdventureResult.Completed)
		{
			foreach(Character c in m_party.LivingMembers)
			{
				// The current arena skill sits at index level-1 and the next at index level, so
				// rank 1 swaps ArenaSkills[0] for ArenaSkills[1].
				int level = GetArenaLevel(c);
				if(level > 0)
					c.Skills.Remove(ArenaSkills[level-1]);

				c.Skills.Add(ArenaSkills[level]);
				c.UpdateStats();
			}
		}
		else
		{
			foreach(Character c in m_party.ActiveMembers)
			{
				// After a failed run, heroes are kept at 1 HP or more.
				c.Stats.HP = Mathf.Max(c.Stats.HP, 1);
			}
		}

        foreach (Character c in m_party.ActiveMembers)
        {
            // Returns each hero to the party they came from.
            c.Party = m_originalParty;
        }
        // Rebuilding the list drops heroes who have now reached the final arena skill.
        UpdateCharacterList();

		//restore UI
		EnableUI(true);
		enabled = true;
		// The town view stays disabled while this tab is shown again.
		if(null != TownUI)
			TownUI.enabled = false;

        m_dungeon.DestroyDungeon();
        m_dungeon = null;
    }

}

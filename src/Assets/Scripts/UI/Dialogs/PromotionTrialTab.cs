/*
 * Sends one eligible hero alone into a generated dungeon for a fee and, on success, grants
 * RewardSkill and/or switches them to RewardClass. UpdateCharacterList builds the roster that
 * OnGUI draws as a grid of profile buttons. Clicking a hero pays Cost, moves that hero into a
 * temporary one-member party and calls EnterDungeon, which builds the dungeon, hands control to
 * the adventure managers and disables this tab. The TurnManager later calls back into ExitDungeon
 * with the result. ExitDungeon applies rewards, returns the hero to the original party, refreshes
 * the roster and tears the dungeon down.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class PromotionTrialTab : BuildingTab
{
    void Start()
    {
        UpdateCharacterList();
    }

    /// <summary>
    /// Gathers the living members of parties standing at this object's position, plus the town's
    /// heroes. It then drops entries that are null, that already know RewardSkill, or that fail
    /// RewardClass restrictions. It runs on Start and again after each trial, so a hero who has
    /// just gained the skill leaves the grid.
    /// </summary>
    void UpdateCharacterList()
    {
        m_activeHeroes = new List<Creature>();

        // add heroes from parties
        foreach (WorldParty p in Game.World.FindParties(WorldObject.Position))
            m_activeHeroes.AddRange(p.Party.LivingMembers);

        // add heroes from town
        if (this.Town != null)
        {
            foreach (Creature c in this.Town.Heroes)
                m_activeHeroes.Add(c);
        }

        // remove if missing or the reward skill is already known
        m_activeHeroes.RemoveAll(h => h == null || h.Skills.Contains(RewardSkill));

        // remove if we don't meet class restrictions
        if (RewardClass != null)
            m_activeHeroes.RemoveAll(h => !RewardClass.MeetRestrictions((Character)h));
    }

    void OnGUI()
    {
        GameUI.Setup();

        // title
        Rect titleRect = GameUI.Label(160, GameUI.ButtonSpacing, Description, TextAlignment.Center);

        // find the number of party members and the rects for each one
        int nameHeight = 22;
        int profileWidth = (int)(GameUI.ProfileImageWidth + GameUI.ProfilePadding);
        int profileHeight = (int)(GameUI.ProfileImageHeight + GameUI.ProfilePadding + nameHeight);
        // wrap is the number of columns and count the number of rows that fit. For example, a
        // 300-wide region with 70-wide profiles gives wrap 4 (300/70 truncated). Heroes past
        // wrap*count are not drawn.
        int wrap = (int)(TabRegion.width / profileWidth);
        int count = (int)((TabRegion.height - titleRect.yMax) / profileHeight);
        // Centres a block exactly wrap by count profiles across the tab, then pins its top just
        // below the title.
        Rect portraitRegion = GameUI.CenterRect(wrap * profileWidth, count * profileHeight, TabRegion.width, TabRegion.height - titleRect.height - GameUI.ProfilePadding);
        portraitRegion.x += TabRegion.x;
        portraitRegion.y = titleRect.yMax + GameUI.ProfilePadding;

        // group
        GameUI.BeginGroup(portraitRegion);

        for (int row = 0; row < count; ++row)
        {
            float y = row * profileHeight;
            for (int i = 0; i < wrap; ++i)
            {
                // Row-major slot index: with wrap 4, row 1 column 2 is hero 6. Slots past the end
                // of the roster draw an empty, disabled profile.
                int heroIndex = i + wrap * row;
                Character c = heroIndex < m_activeHeroes.Count ? (Character)m_activeHeroes[heroIndex] : null;
                GameUI.ProfileButtonMode mode = c != null ? GameUI.ProfileButtonMode.Normal : GameUI.ProfileButtonMode.None;
                bool enabled = (c != null && Game.World.Resources >= Cost);
                float x = i * profileWidth;
                // Clicking pays Cost up front and isolates the hero in a new six-slot party at
                // slot 0. m_originalParty remembers where ExitDungeon must return them.
                if (GameUI.DrawProfile(c, x, y, mode, enabled))
                {
                    m_originalParty = c.Party;
                    m_party = new Party(6);
                    m_party.AddToParty(c, 0);

                    Game.World.Resources -= Cost;

                    EnterDungeon();

                    // The group is closed before the early return so that BeginGroup and EndGroup
                    // stay paired.
                    GameUI.EndGroup();
                    return;
                }

                // draw the gold cost
                if (c != null)
                {
                    // The cost turns red when resources fall short. contentColor is reset to white
                    // afterwards so later GUI drawing is not tinted.
                    bool canPromote = Game.World.Resources >= Cost;
                    if (canPromote)
                        GUI.contentColor = Color.white;
                    else
                        GUI.contentColor = Color.red;

                    float costX = x + GameUI.ProfileWidth;
                    float costY = y + GameUI.ProfileHeight + 1f;

                    GameUI.ShowWorldResources(Cost, costX, costY);
                    GUI.contentColor = Color.white;
                }
            }
        }

        GameUI.EndGroup();
    }

    void BuildDungeon(int level)
    {
        var dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
        // The seed depends only on this object's position and the level, so the same tab and level
        // always yield the same seed. The long sum is truncated to int.
        dungeon.Seed = (int)(WorldObject.Position.X * 5463458053L + WorldObject.Position.Y * 5915587277L + level);
        dungeon.Level = level;
        dungeon.Style = DungeonType;
        dungeon.WorldPosition = new Point(-1, -1);
        m_dungeon = dungeon;

        m_dungeon.BuildDungeon(1);
    }

    void EnterDungeon()
    {
        BuildDungeon(this.DungeonLevel);

        // attach the promotion party
        m_dungeon.Players[0].gameObject.AddComponent("PartyComponent");
        {
            // Runs after PartyComponent has been added to player 0, so the GetComponent call below
            // finds it. The HUD and the component are given the same m_party.
            m_dungeon.Players[0].GetComponent<PlayerHud>().Party = m_party;
            m_dungeon.Players[0].GetComponent<PlayerHud>().enabled = true;
            m_dungeon.Players[0].GetComponent<PartyComponent>().Party = m_party;
        }

        MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
        mm.CurrentMission = MissionType.ClearMini;

        TurnManager tm = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
        tm.AdventureType = IsTown ? AdventureType.SoloDungeonTown : AdventureType.SoloDungeonWorld;
        // Registers ExitDungeon as the end-of-adventure callback; it undoes the setup done here.
        tm.OnEndAdventure = ExitDungeon;

        Game.SetMode(GameMode.Adventure);

        EnableUI(false);

        // Disabling this component stops its OnGUI until ExitDungeon re-enables it.
        this.enabled = false;
    }

    void ExitDungeon(AdventureResult result)
    {
        // Only a completed run grants rewards, and only to living members. On any other result,
        // active members are kept at a minimum of 1 HP.
        if (result == AdventureResult.Completed)
        {
            // learn it!
            foreach (Character c in m_party.LivingMembers)
            {
                if (RewardSkill != null)
                {
                    c.Skills.Add(RewardSkill);
                    // Recomputes stats once the new skill is in the list.
                    c.UpdateStats();
                }

                // switch class
                if (RewardClass != null)
                    RewardClass.SwitchClass(c);
            }
        }
        else
        {
            // give members 1 HP if they don't have any
            foreach (Character c in m_party.ActiveMembers)
                c.Stats.HP = Mathf.Max(c.Stats.HP, 1);

        }

        // give the characters back
        foreach (Character c in m_party.ActiveMembers)
            c.Party = m_originalParty;

        // we need to update our list
        UpdateCharacterList();

        EnableUI(true);

        this.enabled = true;

        // The dungeon is destroyed only after rewards and party restoration have used m_party.
        m_dungeon.DestroyDungeon();
        m_dungeon = null;
    }

    /// <summary>
    /// Level passed to BuildDungeon, where it is also added into the seed.
    /// </summary>
    public int DungeonLevel;
    public DungeonStyle DungeonType;
    public string Description;
    /// <summary>
    /// Charged once per trial when a hero is clicked. It also decides which profiles are enabled
    /// and whether the cost shows red.
    /// </summary>
    public TownResources Cost;
    public Skill RewardSkill;
    public CharacterClass RewardClass;
    private List<Creature> m_activeHeroes;
    private Party m_party;
    private Party m_originalParty;
    private Dungeon m_dungeon;
}

/*
 * Builds a golem recruit. Start creates a level-1 character with every attribute at 1 and wires
 * three lists: attributes, stats and known skills. The player buys attribute points, stat points,
 * levels and trainer skills, and each purchase is allowed only while the running total from
 * GetCost, plus the new item, fits in world gold. Recruit deducts the total, places the golem in
 * the town's hero list, and calls Start again to begin a fresh golem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class GolemFactoryUI : BuildingDialogUI
{
    public Character Character {get; set;}
	public CharacterClass BaseClass;
	public Rect PortraitArea;
	public Rect OverviewArea;
	public Rect UnderviewArea;

    public float TabX;
    public float TabY;
    
	public HeaderColumn[] AttributeColumns;
	public Rect AttributeArea;

	public HeaderColumn[] StatsColumns;
	public Rect StatsArea;

	public HeaderColumn[] SkillsColumns;
	public HeaderColumn[] SkillSelectColumns;
	public Rect SkillsKnownArea;
    public Rect SkillsSelectArea;
    public Rect SkillsTextArea;
    /// <summary>
    /// Skills that can be bought here; only skills in this list count toward the cost.
    /// </summary>
    public List<TrainerSkill> LearnableSkills;
    /// <summary>
    /// -1 means no learnable skill is selected; selecting a known skill resets it.
    /// </summary>
    int m_selectedLearnableSkill = -1;
    int m_firstLearnableSkill = 0;

	PlayerAttributeList m_attributes;
	public int MaxAttribute = 999;
	/// <summary>
	/// Counts attribute points bought across all attributes, each costing AttributeCost.
	/// </summary>
	public int AttributePoints = 0;
	public int AttributeCost = 50;

	PlayerStateList m_stats;
	public int MaxStat = 999;
	/// <summary>
	/// Counts stat points bought, each costing StatsCost.
	/// </summary>
	public int StatPoints = 0;
	public int StatsCost = 50;

    /// <summary>
    /// Charged per character level, including level 1, so a fresh golem already costs this much.
    /// </summary>
    public int LevelUpCost = 1000;

	GolemFactoryTabs m_currentTab;
	PlayerSkillList m_playerSkillList;

	// Use this for initialization
	void Start () 
	{
		PortraitSettings s = PortraitManager.Instance.CreateSettings("Golem", "Male");
		Character = Character.CreatePlayer(BaseClass, 1, null, s);

        // Every attribute starts at 1 so that bought points add to a known base.
        for (int i = 0; i < (int)Attribute.Count; ++i)
        {
            Character.BaseAttributes.SetAttribute((Attribute)i, 1);
        }
        Character.UpdateStats();
		

        m_attributes = new PlayerAttributeList(Character, AttributeColumns);
        m_attributes.OnDecrementAttribute = DecrementAttribute;
        m_attributes.OnIncrementAttribute = IncrementAttribute;
        m_attributes.IconFormatter = AttributeIcons;

        m_stats = new PlayerStateList(Character, StatsColumns);
        m_stats.OnDecrementAttribute = DecrementStat;
        m_stats.OnIncrementAttribute = IncrementStat;
        m_stats.IconFormatter = AttributeStatIcons;

		m_playerSkillList = new PlayerSkillList(Character, SkillsColumns);
        // Using a known skill removes it, which also drops its price from GetCost.
        m_playerSkillList.OnUsed = (skill) => 
        { 
			Character.Skills.Remove(skill);
			m_playerSkillList.ClearSelection();
        };
        // Selecting a known skill clears the learnable selection so only one description shows.
        m_playerSkillList.OnSelected = (selected) =>
        {
            m_selectedLearnableSkill = -1;
        };

        // Resets the counters, since Start also runs after each recruit.
        AttributePoints = 0;
        StatPoints = 0;
    }

    /// <summary>
    /// Mod is the number of points bought for this attribute; it cannot go below 0, so base values
    /// are never lowered.
    /// </summary>
    private void DecrementAttribute(ModifiedAttribute attr)
    {
        if (attr.Mod > 0)
        {
            attr.Mod--;
            Character.BaseAttributes.SetAttribute(attr.Attribute, attr.Base + attr.Mod);
            Character.UpdateStats();
            AttributePoints--;

        }
    }
    private void IncrementAttribute(ModifiedAttribute attr)
    {
		// The check includes the point being added: with defaults, 2 points bought at level 1 give
		// a cost of 1100, so a third needs at least 1150 gold.
		if(attr.Mod < MaxAttribute && AttributeCost+GetCost() <= Game.World.Resources.Gold)
        {
            attr.Mod++;
            Character.BaseAttributes.SetAttribute(attr.Attribute, attr.Base + attr.Mod);
            Character.UpdateStats();
            AttributePoints++;
        }
    }
	/// <summary>
	/// Mirrors DecrementAttribute, but applies the change through ChangeStat on the base stats.
	/// </summary>
	private void DecrementStat(ModifiedState stat)
	{
		if(stat.Mod > 0)
		{
			stat.Mod--;
			ChangeStat(stat.Name, -1);
			StatPoints--;
			
		}
	}
	private void IncrementStat(ModifiedState stat)
	{
		if(stat.Mod < MaxStat && StatsCost+GetCost() <= Game.World.Resources.Gold)
		{
			stat.Mod++;
			ChangeStat(stat.Name, 1);
			StatPoints++;
		}
	}
	/// <summary>
	/// Maps the list's stat names to base stat fields; any other name changes nothing, but stats
	/// are still recomputed.
	/// </summary>
	private void ChangeStat(string stat, int delta)
	{
		switch(stat)
		{
		case "HP": Character.BaseStats.MaxHP += delta; break;
		case "MP": Character.BaseStats.MaxMP += delta; break;
		case "ATK": Character.BaseStats.Attack += delta; break;
		case "DEF": Character.BaseStats.Defense += delta; break;
		case "EVD": Character.BaseStats.Dodge += delta; break;
		}
		Character.UpdateStats();
	}

	/// <summary>
	/// Picks enabled or disabled +/- icons using the same conditions as the increment and decrement
	/// handlers, so the icon shows whether a click will do anything.
	/// </summary>
	private TextureAtlasEntry AttributeIcons(HeaderColumn column, ModifiedAttribute attr)
	{
		if(column.Name == "+")
		{
			if(attr.Mod < MaxAttribute && GetCost()+AttributeCost <= Game.World.Resources.Gold)
				return GameUI.FindIcon(GameUI.IconTypes.Plus);
			else
				return GameUI.FindIcon(GameUI.IconTypes.PlusDisabled);
		}
		else if(column.Name == "-")
		{
			if(attr.Mod > 0)
				return GameUI.FindIcon(GameUI.IconTypes.Minus);
			else
				return GameUI.FindIcon(GameUI.IconTypes.MinusDisabled);
		}
		// Columns other than + and - get no icon.
		return null;
	}
	/// <summary>
	/// Same icon rules as AttributeIcons, applied to stats.
	/// </summary>
	private TextureAtlasEntry AttributeStatIcons(HeaderColumn column, ModifiedState stat)
	{
		if(column.Name == "+")
		{
			if(stat.Mod < MaxStat && GetCost()+StatsCost <= Game.World.Resources.Gold)
				return GameUI.FindIcon(GameUI.IconTypes.Plus);
			else
				return GameUI.FindIcon(GameUI.IconTypes.PlusDisabled);
		}
		else if(column.Name == "-")
		{
			if(stat.Mod > 0)
				return GameUI.FindIcon(GameUI.IconTypes.Minus);
			else
				return GameUI.FindIcon(GameUI.IconTypes.MinusDisabled);
		}
		return null;
	}

	/// <summary>
	/// Creates a fresh character at the new level, keeping the skills, portrait, name and base
	/// attributes, because the level's stats come from CreatePlayer.
	/// </summary>
	private void SetCharacterLevel(int level)
	{
		Character c = Character.CreatePlayer(BaseClass, level, Character.Skills, Character.Portrait);
		c.Name = Character.Name;
		c.BaseAttributes = Character.BaseAttributes;
        c.UpdateStats();
        Character = c;
        // The new character's base stats come from the level, so bought stat points are applied
        // again on top.
        foreach (ModifiedState stat in m_stats.Attributes)
            ChangeStat(stat.Name, stat.Mod);

        // The lists still point at the old character, so they are moved to the new one.
        m_attributes.m_player = Character;
        m_stats.m_player = Character;
        m_playerSkillList.Skills = Character.Skills;
    }

    /// <summary>
    /// Total price: bought points, a charge per level and the price of each known skill found in
    /// LearnableSkills. With defaults, 2 attribute points, 1 stat point and level 2 with no skills
    /// give 2*50 + 1*50 + 2*1000 = 2150.
    /// </summary>
    private int GetCost()
    {
        int skillCost = 0;
        foreach (Skill skill in Character.Skills)
        {
            // Starting skills not offered here are free.
            TrainerSkill learnableSkill = LearnableSkills.Find(ls => ls.Skill == skill);
            if (learnableSkill != null)
            {
                skillCost += learnableSkill.Cost;
            }
        }
        return AttributePoints*AttributeCost + StatPoints*StatsCost + Character.Level*LevelUpCost + skillCost;
    }

	void OnGUI () 
	{
		GameUI.Setup();
		GUI.Box(OverviewArea,string.Empty);
		GameUI.DrawProfile(Character, OverviewArea.x+2, OverviewArea.y+2);
		GameUI.CenteredLabel(OverviewArea.x + OverviewArea.width * 0.5f, OverviewArea.y + OverviewArea.height * 0.5f, Character.Name + " the Golem");

		float x = TabX;
		float w = 48;
        for (int i = 0; i < (int)GolemFactoryTabs.Count; ++i)
		{
            GolemFactoryTabs tabType = (GolemFactoryTabs)i;
			// The button for the current tab is disabled.
			if(GameUI.Button(new Rect(x, TabY, w, 16), tabType.ToString(), tabType != m_currentTab))
			{
				m_currentTab = tabType;
                // Returning after a tab change skips drawing the old tab's content for the rest of
                // this frame.
                return;
			}
			x += GameUI.ButtonSpacing + w;
		}
        if (m_currentTab == GolemFactoryTabs.Stats)
        {
            m_attributes.Show(AttributeArea);
            m_stats.Show(StatsArea);

            Rect levelArea = GameUI.Label(StatsArea.x + 2, StatsArea.yMax-16, "Level " + Character.Level);
            float levelX = StatsArea.xMax - GameUI.ButtonWidth* 2;
            bool downEnabled = Character.Level > 1;
            // Levels are capped at 99 and each extra level must be affordable on top of the
            // current total.
            bool upEnabled = Character.Level < 99 && (GetCost() + LevelUpCost) <= Game.World.Resources.Gold;

            GameUI.IconTypes up = upEnabled ? GameUI.IconTypes.Plus : GameUI.IconTypes.PlusDisabled;
            GameUI.IconTypes down = downEnabled ? GameUI.IconTypes.Minus : GameUI.IconTypes.MinusDisabled;
            if (GameUI.Button(levelX, levelArea.yMax - 16, down, downEnabled))
            {
                SetCharacterLevel(Character.Level - 1);
            }
            if (GameUI.Button(levelX + 32, levelArea.yMax - 16, up, upEnabled))
            {
                SetCharacterLevel(Character.Level + 1);
            }


        }
        else if (m_currentTab == GolemFactoryTabs.Skills)
        {
            // The known-skill description is shown only while no learnable skill is selected, so
            // the two texts do not overlap in SkillsTextArea.
            m_playerSkillList.Show(SkillsKnownArea, SkillsTextArea, m_selectedLearnableSkill == -1);

			GameUIEx.DrawList<TrainerSkill>(
				GameUIEx.ListOptions.Default,
				SkillsSelectArea,
				SkillSelectColumns,
				(column, skill) => 
				{
					if(column.Name == "Cost")
						return skill.Cost.ToString();
					else
						return skill.Skill.Name;
				},
				null,
				LearnableSkills,
				ref m_firstLearnableSkill,
				m_selectedLearnableSkill,
				null,
				selectedSkill => 
				{
                    m_selectedLearnableSkill = selectedSkill;
					m_playerSkillList.ClearSelection();
				},
				(skill) => 
				{
                    // A skill can be bought only if the character may learn it and the running
                    // total plus its cost fits in gold.
                    return Character.CanTeachSkill(skill.Skill) && (GetCost() + skill.Cost) <= Game.World.Resources.Gold;
				},
				skill => 
				{
                    // Teaching the skill adds it to Character.Skills, which is how GetCost starts
                    // charging for it.
                    Character.TeachSkill(skill.Skill,false);
				}
				);
            if (m_selectedLearnableSkill != -1)
            {
                GUI.TextArea(SkillsTextArea, LearnableSkills[m_selectedLearnableSkill].Skill.Description);
            }
		}

		GUI.Box(UnderviewArea, string.Empty);

        // The total is drawn in red when gold cannot cover it, and Recruit is then disabled.
        int cost = GetCost();
		bool enoughResources = Game.World.Resources.Gold >= cost;
		if(!enoughResources)
			GUI.color = Color.red;
		GameUI.CenteredLabel(UnderviewArea.x + UnderviewArea.width * 0.5f,UnderviewArea.y + UnderviewArea.height * 0.5f,  cost + " G");
		GUI.color = Color.white;

        if(GameUI.Button(GameUI.ScreenWidth-GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight-(GameUI.ButtonSpacing+GameUI.ButtonHeight)*3, "Recruit", enoughResources))
		{
			Game.World.Resources.Gold -= cost;
			Character.Heal();

            Town t = Building.GetTown();
			// Fills the first empty hero slot if there is one; otherwise the list grows.
			int open = t.Heroes.IndexOf(null);
			if(open != -1)
				t.Heroes[open] = Character;
			else
				t.Heroes.Add(Character);
			Game.HeroRecruited();
			// Restarts with a new level-1 golem and zeroed counters for the next recruit.
			Start();
        }

        // As in the other dialogs, a true result from the callback closes the dialog.
        if (null != OnGuiCallback)
            if (OnGuiCallback())
            {
                if (null != OnDone)
                    OnDone();
                Destroy(gameObject);
            }
    }
}

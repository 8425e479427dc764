/*
 * Draws the hall's recruits as a row of profiles; a click selects one and builds its attribute,
 * stats and skill lists, which are shown under the tabs. Recruit moves the selected character to
 * the town's heroes, drops it from the hall and clears the selection. When OnGuiCallback returns
 * true, the dialog calls OnDone and destroys itself.
 */
using UnityEngine;

// The town hall's dialog: the hall's recruits with their portraits, the selected one's stats and skills on the
// PlayerRecruitTabs tabs, and Recruit, which sends the selected one to the town's heroes.
public class PlayerRecruitUI : BuildingDialogUI
{
    public Rect OverviewArea;

    public float TabX;
    public float TabY;

    public HeaderColumn[] AttributeColumns;
    public Rect AttributeArea;

    public HeaderColumn[] StatsColumns;
    public Rect StatsArea;

    public HeaderColumn[] SkillsColumns;
    public Rect SkillsKnownArea;
    public Rect SkillsTextArea;

    /// <summary>
    /// -1 means no recruit is selected; the three lists below are only built and read while one is.
    /// </summary>
    int m_selected = -1;
    PlayerRecruitTabs m_currentTab;
    PlayerAttributeList m_attributes;
    PlayerStateList m_stats;
    PlayerSkillList m_playerSkillList;

    BuildingTownHall Hall { get { return (BuildingTownHall)Building; } }

    void Select(int recruit)
    {
        m_selected = recruit;
        // Clearing leaves the old lists in place; they are not drawn while m_selected is -1.
        if (recruit == -1)
            return;

        Character character = Hall.Recruits[recruit];
        m_attributes = new PlayerAttributeList(character, AttributeColumns);
        m_stats = new PlayerStateList(character, StatsColumns);
        m_playerSkillList = new PlayerSkillList(character, SkillsColumns);
    }

    void OnGUI()
    {
        GameUI.Setup();
        GUI.Box(OverviewArea, string.Empty);

        float x = OverviewArea.x + 2;
        for (int i = 0; i < Hall.Recruits.Count; ++i)
        {
            // Returning after a click skips the rest of this frame's drawing, which would still
            // use the old selection.
            if (GameUI.DrawProfile(Hall.Recruits[i], x, OverviewArea.y + 2, i == m_selected ? GameUI.ProfileButtonMode.Normal : GameUI.ProfileButtonMode.NormalDark))
            {
                Select(i);
                return;
            }
            x += GameUI.ProfileWidth + GameUI.ButtonSpacing;
        }

        if (m_selected != -1)
        {
            Character character = Hall.Recruits[m_selected];
            x = TabX;
            float w = 48;
            for (int i = 0; i < (int)PlayerRecruitTabs.Count; ++i)
            {
                PlayerRecruitTabs tabType = (PlayerRecruitTabs)i;
                // The current tab's button is passed false; the chosen tab stays in place when
                // another recruit is picked.
                if (GameUI.Button(new Rect(x, TabY, w, 16), tabType.ToString(), tabType != m_currentTab))
                {
                    m_currentTab = tabType;
                    return;
                }
                x += GameUI.ButtonSpacing + w;
            }
            // x now lies past the last tab, so the name follows the tab row.
            GameUI.Label(x, TabY, character.Name + " the " + character.ClassName + " Lv " + character.Level);

            if (m_currentTab == PlayerRecruitTabs.Stats)
            {
                m_attributes.Show(AttributeArea);
                m_stats.Show(StatsArea);
            }
            else
            {
                m_playerSkillList.Show(SkillsKnownArea, SkillsTextArea, true);
            }
        }

        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - (GameUI.ButtonSpacing + GameUI.ButtonHeight) * 3, "Recruit", m_selected != -1))
        {
            // into the town's first empty hero slot, else appended, as the town takes heroes back
            Building.GetTown().DisassembleParty(new Creature[] { Hall.Recruits[m_selected] });
            // Removing shifts later recruits down one index, so the selection is cleared rather
            // than left on a different character.
            Hall.Recruits.RemoveAt(m_selected);
            Game.HeroRecruited();
            Select(-1);
            return;
        }

        if (null != OnGuiCallback && OnGuiCallback())
        {
            if (null != OnDone)
                OnDone();
            Destroy(gameObject);
        }
    }
}

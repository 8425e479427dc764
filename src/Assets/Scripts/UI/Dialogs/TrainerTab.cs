/*
 * Shows a trainer's sortable skill list. Once a skill is activated, it switches to a party picker
 * where the chosen member learns that skill for gold. OnGUI re-sorts Skills every frame, then
 * draws either the list or the picker depending on m_selectingCharacter. DrawList reports column
 * clicks for sorting, row selection into m_selectedItem, per-row eligibility through CanSelect,
 * and activation through LearnSkill. The picker then reads Skills[m_selectedItem], so a row has to
 * be selected before it is activated.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TrainerTab : BuildingTab
{
    void Start()
    {
        m_firstItem = 0;
        m_selectedItem = -1;
        m_selectingCharacter = false;

        // Sorting starts on the first column, so SkillColumns needs at least one entry.
        m_sortColumn = SkillColumns[0];
    }

    void OnGUI()
    {
        GameUI.Setup();
        if (m_sortColumn != null)
            SortItems(Skills, m_sortColumn, m_sortMode);

        // select party member
        if (m_selectingCharacter)
        {
            GameUI.BeginGroup(TabRegion);
            GameUI.CenteredLabel(TabRegion.width / 2, 16, "Who will learn?");
            float px = TabRegion.width / 2 - GameUI.ProfileWidth - GameUI.ProfilePadding / 2;
            // Centres three rows of profiles vertically. px places the two-column block around the
            // tab's horizontal middle.
            float py = (TabRegion.height - 3 * (GameUI.ProfileHeight + GameUI.ProfilePadding)) / 2;
            Character c = SelectPartyMember(px, py);
            if (c != null)
                PlayerSelected(c);
            else if (GameUI.Button(TabRegion.width / 2 - GameUI.ButtonWidth / 2, TabRegion.height - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Cancel))
                PlayerSelectCanceled();
            GameUI.EndGroup();
        }
        else
        {
            GUI.TextArea(DialogRect, Description);

            GameUIEx.DrawList<TrainerSkill>(GameUIEx.ListOptions.Default, InventoryRect,
                SkillColumns, ColumnFormatter, null, Skills,
                ref m_firstItem, m_selectedItem,
                column =>
                {
                    // Clicking the current sort column flips direction: Descending is 0 and
                    // Ascending is 1, so 1 - mode toggles between them. Clicking a different
                    // column keeps the current direction.
                    if (m_sortColumn == column)
                        m_sortMode = (SortMode)(1 - (int)m_sortMode);
                    m_sortColumn = column;
                },
                index =>
                {
                    m_selectedItem = index;
                },
                CanSelect,
                LearnSkill
                );
        }
    }

    Character SelectPartyMember(float partyX, float partyY)
    {
        // Lays members out two per row: member i goes to row i/2 and column i%2, so member 3 lands
        // in row 1, column 1. Slots up to NumMembers with no member draw as disabled profiles.
        for (int i = 0; i < InteractingParty.NumMembers; ++i)
        {
            var character = i < InteractingParty.Members.Count ? InteractingParty.Members[i] as Character : null;

            float y = partyY + (i / 2) * (GameUI.ProfileHeight + GameUI.ProfilePadding);
            float x = partyX + (i % 2) * (GameUI.ProfileWidth + GameUI.ProfilePadding);

            GameUI.ProfileButtonMode mode = GameUI.ProfileButtonMode.Both;
            bool enabled = character != null && CanLearn(character, Skills[m_selectedItem].Skill);
            if (GameUI.DrawProfile(character, x, y, mode, enabled))
                return character;
            x += GameUI.ProfileWidth + GameUI.ProfilePadding;
        }

        return null;
    }

    void SortItems(List<TrainerSkill> items, HeaderColumn column, SortMode mode)
    {
        Comparison<TrainerSkill> skillComparer = delegate(TrainerSkill x, TrainerSkill y)
        {
            // The Cost column compares numerically; any other column compares the formatted text,
            // which is the skill name. Descending swaps the arguments instead of negating the
            // result.
            if (column.Name == "Cost")
                return mode == SortMode.Ascending ? x.Cost.CompareTo(y.Cost) : y.Cost.CompareTo(x.Cost);
            if (mode == SortMode.Ascending)
                return String.Compare(ColumnFormatter(column, x), ColumnFormatter(column, y));
            else
                return String.Compare(ColumnFormatter(column, y), ColumnFormatter(column, x));
        };

        items.Sort(skillComparer);
    }

    void LearnSkill(TrainerSkill skill)
    {
        m_selectingCharacter = true;
    }

    void PlayerSelected(Creature c)
    {
        TrainerSkill skill = Skills[m_selectedItem];

        // Teaches the skill, then deducts its cost from gold. Resetting m_selectedItem and the
        // flag returns OnGUI to the list view.
        c.TeachSkill(skill.Skill, false);

        Game.World.Resources.Gold -= skill.Cost;

        m_selectedItem = -1;
        m_selectingCharacter = false;
    }

    bool PlayerSelector(Creature c)
    {
        return c.CanTeachSkill(Skills[m_selectedItem].Skill);
    }

    void PlayerSelectCanceled()
    {
        m_selectingCharacter = false;
    }

    string ColumnFormatter(HeaderColumn column, TrainerSkill skill)
    {
        // The Cost column shows the cost; every other column shows the skill name.
        if (column.Name == "Cost")
            return skill.Cost.ToString();

        return skill.Skill.Name;
    }

    bool CanLearn(Creature c, Skill skill)
    {
        return c.CanTeachSkill(skill);
    }

    bool CanSelect(TrainerSkill skill)
    {
        // A row is selectable only when the party can afford it and at least one active member can
        // learn the skill.
        bool canPay = skill.Cost <= Game.World.Resources.Gold;
        if (canPay)
        {
            foreach (var c in InteractingParty.ActiveMembers)
            {
                if (CanLearn(c, skill.Skill))
                    return true;
            }
        }
        return false;
    }

    public HeaderColumn[] SkillColumns;
    public List<TrainerSkill> Skills;
    public string Description;
    public Rect IconRect;
    public Rect DialogRect;
    public Rect InventoryRect;

    bool m_selectingCharacter;
    SortMode m_sortMode = SortMode.Ascending;
    HeaderColumn m_sortColumn;
    int m_firstItem = 0;
    /// <summary>
    /// Index into Skills of the highlighted row; -1 means none is selected.
    /// </summary>
    int m_selectedItem = 0;
    
    enum SortMode
    {
        Descending,
        Ascending
    }
}

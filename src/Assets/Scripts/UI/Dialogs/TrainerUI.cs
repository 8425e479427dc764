/*
 * Presents a world trainer's skill list, using the player HUD to pick the learner. Start caches
 * the PlayerHud on the same object. Activating a row puts the HUD into Target mode and installs
 * PlayerSelected, PlayerSelector and PlayerSelectCanceled as its callbacks. While Target mode is
 * on, OnGUI only shows a prompt. PlayerSelected teaches the skill at m_selectedItem, takes the
 * gold and sets the HUD to Disable.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TrainerUI : MonoBehaviour
{
    void Start()
    {
        m_hud = GetComponent<PlayerHud>();
        m_firstItem = 0;
        m_selectedItem = -1;

        // Requires at least one column; the list starts out sorted by the first one.
        m_sortColumn = SkillColumns[0];
    }

    void OnGUI()
    {
        GameUI.Setup();
        // Skills are re-sorted in place every frame, so m_selectedItem indexes into the sorted
        // order.
        if (m_sortColumn != null)
            SortItems(TrainerType.Skills, m_sortColumn, m_sortMode);

        // enabled?
        if (m_hud.Mode == PlayerHudMode.Target)
        {
            GameUI.CenteredLabel(160, 120, "Who will learn?");
        }
        else
        {
            GUI.TextArea(DialogRect, TrainerType.InteractiveDescription);

            // The icon is frame 0 of the world object's first icon animation, drawn at double
            // scale.
            GameUI.DrawTextureScale(WorldObjectTexture, WorldObjectTexture.Animations[WorldObject.Type.IconAnimations[0]].Frames[0],
                IconRect.x, IconRect.y, 2f);

            GameUIEx.DrawList<TrainerSkill>(GameUIEx.ListOptions.Default, InventoryRect,
                SkillColumns, ColumnFormatter, null, TrainerType.Skills,
                ref m_firstItem, m_selectedItem,
                column =>
                {
                    // Clicking the same column toggles between Descending (0) and Ascending (1); a
                    // new column keeps the current direction.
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

    void SortItems(List<TrainerSkill> items, HeaderColumn column, SortMode mode)
    {
        Comparison<TrainerSkill> skillComparer = delegate(TrainerSkill x, TrainerSkill y)
        {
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
        // Hands selection to the HUD. Both the selected and the cancel callbacks end Target mode
        // by setting Disable.
        m_hud.Mode = PlayerHudMode.Target;
        m_hud.OnPlayerSelected = PlayerSelected;
        m_hud.CanPlayerSelect = PlayerSelector;
        m_hud.OnSelectionCancel = PlayerSelectCanceled;
    }

    void PlayerSelected(Creature c)
    {
        TrainerSkill skill = TrainerType.Skills[m_selectedItem];

        c.TeachSkill(skill.Skill, false);

        Game.World.Resources.Gold -= skill.Cost;

        m_hud.Mode = PlayerHudMode.Disable;
        m_selectedItem = -1;
    }

    bool PlayerSelector(Creature c)
    {
        // Filters which party members the HUD lets the player pick for the selected skill.
        return c.CanTeachSkill(TrainerType.Skills[m_selectedItem].Skill);
    }

    void PlayerSelectCanceled()
    {
        m_hud.Mode = PlayerHudMode.Disable;
    }

    string ColumnFormatter(HeaderColumn column, TrainerSkill skill)
    {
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
        bool canPay = skill.Cost <= Game.World.Resources.Gold;
        if (canPay)
        {
            // Eligibility is checked against the HUD's party.
            foreach (var c in m_hud.Party.ActiveMembers)
            {
                if (CanLearn(c, skill.Skill))
                    return true;
            }
        }
        return false;
    }

    public Action OnDone;
    public HeaderColumn[] SkillColumns;
    public WorldObject WorldObject;
    public AnimatedTextureAtlas WorldObjectTexture;
    public WorldTrainerType TrainerType;
    public Rect IconRect;
    public Rect DialogRect;
    public Rect InventoryRect;

    PlayerHud m_hud;
    SortMode m_sortMode = SortMode.Ascending;
    HeaderColumn m_sortColumn;
    int m_firstItem = 0;
    int m_selectedItem = 0;
    
    enum SortMode
    {
        Descending,
        Ascending
    }
}

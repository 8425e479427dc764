/*
 * Builds the skill menu for a character in battle. It lists the executor's non-passive skills
 * whose type matches SkillMode and disables those the executor cannot execute. While a skill is
 * highlighted, it draws the executor's profile showing MP as it would be after paying the cost,
 * and it shows the skill's description.
 */
using System.Linq;
using UnityEngine;

public class BattleSkillUI : BattleMenuUI<Skill>
{
    public SkillType SkillMode;
    public Rect SkillDescriptionRect;

    protected void Start()
    {
        base.Start();

        // A skill qualifies if it shares any flag bit with SkillMode; Executor must already be set
        // when Start runs.
        m_items = Executor.Skills.Where(skill => (skill.Type & SkillMode) != 0 && !(skill is PassiveSkill)).ToList();
    }

    protected override bool CanSelect(Skill skill)
    {
        return skill.CanExecute(Executor);
    }

    protected override void OnColumnSelected(HeaderColumn column)
    {
    }

    protected override string FormatColumn(HeaderColumn column, Skill skill)
    {
        switch (column.Name)
        {
            case "Skill": return skill.Name;
            case "Cost": return skill.MpCost.ToString();
            default: return string.Empty;
        }
    }

    protected override TextureAtlasEntry GetIcon(HeaderColumn column, Skill skill)
    {
        return null;
    }

    protected override void OnGUI()
    {
        // A lower depth draws this menu above GUI elements that have a higher depth.
        GUI.depth = -5;
        base.OnGUI();

        // if selected item, lets show a nice profile box
        if (SelectedItem != -1)
        {
            // Profiles sit two per row: index 3 gives row 1, the right column (x = ScreenWidth -
            // BattleProfileWidth) and y = BattleProfileHeight.
            int mypos = this.Executor.Party.Members.IndexOf(Executor);
            int row = mypos / 2;
            float x = (mypos % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth);
            float y = GameUI.BattleProfileHeight * row;
            int temp_mp = Executor.Stats.MP;
            // MP is lowered only for the draw and restored straight after it in the same call, so
            // the preview never changes the real stat.
            Executor.Stats.MP -= m_items[SelectedItem].MpCost;
            GameUI.DrawBattleProfile((Character)Executor, x, y, true);
            Executor.Stats.MP = temp_mp;
        }

        GUI.TextArea(SkillDescriptionRect,
            SelectedItem == -1 ? string.Empty : m_items[SelectedItem].Description);
    }
}

/*
 * Presents a usable item as a skill. Setting Item copies the item skill's Type and Targeting,
 * while Name, CanTarget and Execute forward to the item. Item must be set before these are used.
 */
using System.Collections.Generic;

public class UseItemSkill : Skill
{
	UsableItem m_item = null;
	
	public UsableItem Item {
		get { return m_item; }
		set {
			m_item = value;
			this.Type = m_item.Skill.Type;
			this.Targeting = m_item.Skill.Targeting;
		}
	}
	
	public override string Name {
		get { return m_item.Name; }
	}
	
	public override bool CanTarget(Creature target)
	{
		return m_item.Skill.CanTarget(target);
	}
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		// Runs the item's skill at the item's SkillLevel, ignoring the level passed in.
		this.Item.Skill.Execute(manager, m_item.SkillLevel, executor, targets);
	}
}

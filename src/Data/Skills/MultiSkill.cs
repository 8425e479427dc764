/*
 * Runs a list of sub-skills by queuing one battle event per entry, each at the same skill level.
 * Each sub-skill uses either the original targets or targets re-chosen from its own targeting
 * mode. An optional action event follows each one.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiSkill : Skill
{
	public List<Skill> Skills;
	public bool PerSkillTargeting;
	public Transform DelayAction;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		foreach(Skill skill in Skills)
		{
			List<Creature> skillTargets = targets;
			
			if(PerSkillTargeting)
			{
				// Re-chooses targets using the sub-skill's Targeting flags rather than this
				// skill's.
				skillTargets = SelectTargets(manager, executor, skill.Targeting, targets);
			}
			
			manager.AddEvent(new BattleEventSkill(executor, skillLevel, skillTargets, skill));
			
			if(null != DelayAction)
			{
				manager.AddEvent(new BattleEventAction(executor, DelayAction));
			}
		}
	}
}

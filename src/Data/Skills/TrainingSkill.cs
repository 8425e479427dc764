/*
 * Teaches the configured Skill to living targets that do not have it yet, then has each learner
 * recalculate its stats.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrainingSkill : Skill
{
	public Skill Skill;
	
	public override bool CanTarget(Creature target)
	{
		return base.CanTarget(target) && !target.Skills.Contains(Skill);
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		foreach(Creature target in targets)
		{
			// Checked again per target, so a creature listed twice learns the skill only once.
			if(!target.Skills.Contains(Skill))
			{
				MessageLog.AddMessage(target.Name + " learns " + Skill.Name);
				target.Skills.Add(Skill);

				// Attach any abilities granted by the skill
				target.UpdateStats();
			}
		}
	}
}

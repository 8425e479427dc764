/*
 * Adds no behaviour of its own: executing it only runs the base Skill step, which posts its
 * message if one is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightSkill : Skill
{
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
	}
}

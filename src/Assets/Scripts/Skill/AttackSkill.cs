/*
 * Attacks each target with neutral damage and unchanged attack and defense; a target no longer
 * alive is swapped for the manager's default target, and nothing happens if none is found.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackSkill : BaseAttackSkill
{
	public BattleAction ActionHit;
	public BattleAction ActionMiss;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		foreach(Creature defender in targets)
		{
			Creature tgt = defender;
			if(tgt.Status != CreatureStatus.Alive)
			{
				tgt = manager.SelectDefaultTarget(executor);
			}

			if(null != tgt)
			{
				AttackTarget(manager, skillLevel, executor, tgt, DamageTypes.Neutral, 1.0f, 1.0f, ActionHit, ActionMiss);
			}
		}
	}
}

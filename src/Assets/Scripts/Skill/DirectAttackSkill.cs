/*
 * Uses the same target handling as AttackSkill, but the damage type, the hit and miss actions and
 * the multipliers come from the asset; the multipliers scale the attacker's Attack and the
 * defender's Defense before the damage curve.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectAttackSkill : BaseAttackSkill
{
	public DamageTypes DamageType;

	public BattleAction HitAction;
	public BattleAction MissAction;

	public float AttackModifier = 1.0f;
	public float DefenseModifier = 1.0f;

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
				AttackTarget(manager, skillLevel, executor, tgt, DamageType, AttackModifier, DefenseModifier, HitAction, MissAction);
			}
		}
	}
}

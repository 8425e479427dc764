/*
 * Drains MP from each target and returns part of the total to the caster. For each target it rolls
 * a varied amount, caps it at the target's current MP, subtracts it and, if an effect is set,
 * spawns it. After the loop, DrainPercentage of the summed drain is added to the caster's MP,
 * capped at MaxMP.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrainMp : Skill
{
	public int BaseDamage;
	public float DamageVariance;
	public int DamagePerLevel;
	public float DrainPercentage;

	public Transform Action;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
		int damage = 0;

		// Inflict damage on targets
		foreach (Creature target in targets)
		{
			int skillDamage = BaseDamage + DamagePerLevel * skillLevel;
			// Example: skillDamage 20 with DamageVariance 0.25 rolls a float between 15 and 25,
			// and the int cast truncates it.
			int varDamage = (int)Random.Range(skillDamage * (1 - DamageVariance),
								   			 			skillDamage * (1 + DamageVariance));

			// Clamp damage
			varDamage = Mathf.Min(varDamage, target.Stats.MP);
			damage += varDamage;

			MessageLog.AddMessage(executor.Name + " absorbs " + varDamage + " MP from " + target.Name);
			target.Stats.MP = Mathf.Max(0, target.Stats.MP - varDamage);

			// Spawn special effect if provided
			if (null != Action)
			{
				SpawnAction(manager, executor, Action, target);
			}
		}

		// Recover MP as a percentage of what was drained
		int newMP = Mathf.Min(executor.Stats.MaxMP, executor.Stats.MP + Mathf.FloorToInt(damage * DrainPercentage));
		// When the caster is already at MaxMP this is not positive, so no recovery message is
		// logged.
		int recoveredMP = newMP - executor.Stats.MP;

		if (recoveredMP > 0)
		{
			MessageLog.AddMessage(executor.Name + " recovers " + recoveredMP + " MP");
		}

		executor.Stats.MP = newMP;
	}
}

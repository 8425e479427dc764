/*
 * Damages every target, dead ones included, then heals the executor by DrainPercentage of the
 * positive damage dealt, floored; for example, 12 and 8 drained at 0.5 heal 10.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrainHp : Skill
{
	public DamageTypes DamageType;
	public int BaseDamage;
	public float DamageVariance;
	public int DamagePerLevel;
	public float DrainPercentage;

	public Transform Action;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		int totalHealth = 0;
		foreach(Creature tgt in targets)
		{
			int dmg = BaseDamage + DamagePerLevel * skillLevel;
			// Float Range includes both ends, and the cast truncates toward zero.
			int baseDmg = (int)Random.Range(dmg * (1.0f - DamageVariance), dmg * (1.0f + DamageVariance));
			int damage = tgt.Damage(baseDmg, DamageType);

			totalHealth += Mathf.Max(0, damage);

			MessageLog.AddMessage(executor.Name + " drains " + damage + " HP from " + tgt.Name);
			
			if(null != Action)
			{
				SpawnAction(manager, executor, Action, tgt);
			}
		}

		totalHealth = Mathf.FloorToInt(DrainPercentage * totalHealth);
		// The executor must be non-null; healing is sent as negative Light damage, and the message
		// negates the result, the same way DirectDamageSkill reads negative as healed.
		int healed = executor.Damage(-totalHealth, DamageTypes.Light);
		MessageLog.AddMessage(executor.Name + " healed for " + -healed + " HP");
	}
}

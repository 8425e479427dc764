/*
 * Deals damage to each living target from a base value, skill level and one executor attribute.
 * Unless Silent, it logs the damage or healing, and it spawns the action on each target. A
 * negative result from Damage is reported as healing.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectDamageSkill : Skill
{
	public DamageTypes DamageType;
	public int BaseDamage;
	public float DamageVariance;
	public int DamagePerLevel;

	public Transform Action;

	public Attribute PrimaryAttribute = Attribute.Intelligence;
	public float AttributeBonus = 0.05f;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		foreach(Creature tgt in targets)
		{
			// Dead targets are skipped, not replaced.
			if(tgt.Status != CreatureStatus.Alive)
			{
				continue;
			}

			float dmg = BaseDamage + DamagePerLevel * skillLevel;
			float bonus = 1.0f;
			if(executor != null)
			{
				// Example: an attribute of 20 and AttributeBonus 0.05 give 1 + 20 × 0.05 × 0.1 =
				// 1.1; with no executor the bonus stays 1.
				bonus = 1.0f + executor.Attributes.GetAttribute(PrimaryAttribute) * AttributeBonus * 0.1f;
			}

			dmg = bonus * dmg;
			int min = Mathf.FloorToInt(dmg * (1.0f - DamageVariance));
			int max = Mathf.CeilToInt(dmg * (1.0f + DamageVariance));
			// Integer Range excludes max: dmg 22 with variance 0.1 gives bounds of 19 and 25, so
			// rolls from 19 to 24.
			int baseDmg = Random.Range(min, max);
			int damage = tgt.Damage(baseDmg, DamageType);

			Debug.Log(string.Format("{0} Dmg {1} ({2}:{3}-{4}) (Base {5} * {6}", Name, damage, baseDmg, min, max, dmg, bonus));
			if(false == Silent)
			{
				if(damage < 0)
				{
					if(null == executor || executor == tgt)
					{
						MessageLog.AddMessage(tgt.Name + " healed for " + -damage + " HP");
					}
					else
					{
						MessageLog.AddMessage(executor.Name + " heals " + tgt.Name + " for " + -damage + " HP");
					}
				}
				else
				{
					// A roll of zero logs nothing and records no attacked effect.
					if(baseDmg > 0)
					{
						if(null == executor || executor == tgt)
						{
							MessageLog.AddMessage(tgt.Name + " takes " + damage + " damage");
						}
						else
						{
							MessageLog.AddMessage(executor.Name + " does " + damage + " damage to " + tgt.Name);
						}
						tgt.Effects.Add(new BattleEffectAttacked { Attacker = executor, Hit = damage > 0 });
					}
				}
			}

			if(null != Action)
			{
				SpawnAction(manager, executor, Action, tgt);
			}
		}
	}
}

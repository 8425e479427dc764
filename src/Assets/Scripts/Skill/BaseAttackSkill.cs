/*
 * Resolves one attack at a time. A dodge roll decides hit or miss. A hit's damage comes from a
 * logistic curve of attack minus defense, times a power of attack. AttackTarget records the result
 * on the target, queues a battle event and spawns the matching action, with tuning values read
 * from BattleManager.Instance.
 */
using UnityEngine;

public class BaseAttackSkill : Skill
{
	private enum AttackResult
	{
		Hit,
		Miss
	};

	private AttackResult Attack(Creature attacker, Creature defender)
	{
		Debug.Log(string.Format("{0} attacks {1}", attacker, defender));
		
		// get miss chance
		int missChance = defender.Stats.Dodge - (int)Mathf.Sqrt(Mathf.Max(0, attacker.Attributes.Agility - 1));
		missChance = Mathf.Max(0, missChance);
		// Range(0, 100) yields 0..99, so the miss chance reads as a percentage.
		if(Random.Range(0, 100) < Mathf.Min(90, missChance))
		{
			Debug.Log("Dodged");
			return AttackResult.Miss;
		}
		
		Debug.Log("Hit");
		return AttackResult.Hit;
	}
	
	private int CalculateDamage(Creature attacker, float attackModifier, Creature defender, float defenseModifier)
	{
		int att = Mathf.FloorToInt(attacker.Stats.Attack * attackModifier);
		int def = Mathf.FloorToInt(defender.Stats.Defense * defenseModifier);
		
		Debug.Log(string.Format("{0} damages {1} - {2} vs {3}", attacker, defender, att, def));
		
		float attackMargin = att - def;
		// The curve is 0.5 when attack equals defense and moves toward 1 or 0 as the margin grows
		// either way; AttackDefenseExp sets how fast.
		float curve = 1.0f / (1.0f + Mathf.Exp(- attackMargin / BattleManager.Instance.AttackDefenseExp));
		float absoluteDamage = BattleManager.Instance.AttackDamageScale * Mathf.Pow(BattleManager.Instance.AttackDamageBase + att, BattleManager.Instance.AttackDamageExp);
		
		// remap 0.5 onwards to 1.0 onwards
		if(attackMargin >= 0.0f)
		{
			// Positive margins map [0.5, 1) to [1, 2) and negative ones map (0, 0.5) to (0.5, 1),
			// so the multiplier stays between 0.5 and 2 and equals 1 at zero margin.
			curve = 1.0f + (curve - 0.5f) * 2.0f;
		}
		else
		{
			curve = curve + 0.5f;
		}
		
		float dmg = curve * absoluteDamage;
		
		float damageVariation = BattleManager.Instance.DamageVariation;
		float minDamage = dmg * (1.0f - damageVariation);
		float maxDamage = dmg * (1.0f + damageVariation);
		
		// Both bounds are rounded outward and kept at 1 or more, so every hit does damage.
		minDamage = Mathf.Max(1.0f, Mathf.Floor(minDamage));
		maxDamage = Mathf.Max(1.0f, Mathf.Ceil(maxDamage));
		
		// Float Range includes both ends and the cast truncates: bounds of 9 and 11 give 9 or 10,
		// and 11 only on an exact roll of 11.
		int damage = (int)Random.Range(minDamage, maxDamage);
		Debug.Log(string.Format("Damage: {0} - {1} = {2} ({3}->{4}({5}))", minDamage, maxDamage, damage, absoluteDamage, dmg, curve));
		
		return damage;
	}

	protected virtual void AttackTarget(BattleManager manager, int skillLevel, Creature executor, Creature target, DamageTypes damageType, float attackModifier, float defenseModifier, BattleAction hitAction, BattleAction missAction)
	{
		AttackResult attackResult = Attack(executor, target);
		// The attacked effect is recorded for hits and misses alike, before any event is queued.
		target.Effects.Add(new BattleEffectAttacked { Attacker = executor, Hit = attackResult == AttackResult.Hit });
		if(attackResult == AttackResult.Hit)
		{
			int damage = CalculateDamage(executor, attackModifier, target, defenseModifier);
			
			manager.AddEvent(new BattleEventDamage(executor, target, damage, damageType));
			// The action matching the outcome is dereferenced, so it must be set.
			SpawnAction(manager, executor, hitAction.transform, target);
			
			if(null != target.Object)
			{
				// A target with an Object is expected to carry a MonsterController.
				MonsterController mc = target.Object.GetComponent<MonsterController>();
				mc.Flash(0.2f, 0.1f);
			}
		}
		else
		{
			manager.AddEvent(new BattleEventMiss(executor, target));
			SpawnAction(manager, executor, missAction.transform, target);
		}
	}

}

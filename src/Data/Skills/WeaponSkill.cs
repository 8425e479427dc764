/*
 * Attacks each target with the executor's main-hand weapon, or with the manager's default weapon
 * when there is none. The damage type comes from the weapon unless overridden. Targets that are
 * not alive are swapped for the manager's default target. The weapon class's attack and miss
 * values go to AttackTarget with this skill's modifiers.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponSkill : BaseAttackSkill
{
	public bool OverrideDamageType;
	public DamageTypes DamageType;
	public float AttackModifier = 1f;
	public float DefenseModifier = 1f;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
		
		Weapon weapon = executor.Equipment.GetItem(EquipmentSlots.MainHand) as Weapon;
		if(null == weapon)
		{
			weapon = manager.DefaultWeapon;
			Debug.LogWarning(executor + " attacked with out a weapon");
		}

		DamageTypes damageType = weapon.DamageType;

		if(OverrideDamageType)
		{
			damageType = DamageType;
		}
		
		foreach(Creature target in targets)
		{
			Creature defender = target;
			if(defender.Status != CreatureStatus.Alive)
			{
				defender = manager.SelectDefaultTarget(executor);
			}
			
			AttackTarget(manager, skillLevel, executor, defender, damageType, 
				AttackModifier, DefenseModifier, weapon.WeaponClass.Attack, weapon.WeaponClass.Miss);
		}
	}
}

/*
 * Equipment modifier that runs the base effect and then sets the weapon's damage type; the cast
 * throws unless the item is a Weapon.
 */
using UnityEngine;

public class WeaponModifier : EquipmentModifier
{
	public DamageTypes DamageType;

	public override void ApplyEffect(EquippableItem item)
	{
		base.ApplyEffect(item);

		Weapon weapon = (Weapon)item;
		weapon.DamageType = DamageType;
	}
}

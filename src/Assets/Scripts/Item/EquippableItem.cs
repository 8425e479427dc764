/*
 * An item worn in one equipment slot, carrying stat bonuses and modifiers. GetSlot maps the item's
 * equipment type to a slot. CanEquip requires that slot and then, for weapons and armor, that the
 * character's class allows the item's weapon or armor class.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquippableItem : Item
{
	public EquipmentType Location;
	public CreatureState State;
	public CreatureAttributes Attributes;
	public CreatureResistances Resistances;
	public List<EquipmentModifier> Modifiers = new List<EquipmentModifier>();

	public EquipmentSlots GetSlot()
	{
		switch(Location)
		{
		// One-handed and two-handed weapons both go in MainHand.
		case EquipmentType.Weapon:
		case EquipmentType.Weapon2H:
			return EquipmentSlots.MainHand;
		case EquipmentType.Shield:
			return EquipmentSlots.OffHand;
		case EquipmentType.Accessory:
			return EquipmentSlots.Accessory;
		default:
			return (EquipmentSlots)Location; // Head, Torso, Hands and Feet have the same values in both
		}
	}

	public bool CanEquip(Character c, EquipmentSlots slot)
	{
		// The slot check comes first, so an item offered for the wrong slot fails whatever the
		// class allows.
		if(GetSlot() != slot)
		{
			return false;
		}

		Weapon weapon = this as Weapon;
		if(null != weapon)
		{
			return c.Class.AllowedWeapons.Contains(weapon.WeaponClass);
		}

		Armor armor = this as Armor;
		if(null != armor)
		{
			return c.Class.AllowedArmor.Contains(armor.ArmorClass);
		}

		// Items that are neither weapons nor armor fit any character, as long as the slot matches.
		return true;
	}
}

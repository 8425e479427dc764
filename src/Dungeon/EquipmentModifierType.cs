/*
 * Flags for the gear a modifier fits; for example, Equipment is Armor|Accessory = 6 and Any = 7.
 */
using System;

[Serializable, Flags]
public enum EquipmentModifierType
{
	None = 0,
	Weapon = 1,
	Armor = 2,
	Accessory = 4,
	Equipment = Armor | Accessory,
	WeaponOrAccessory = Weapon | Accessory,
	Any = Weapon | Armor | Accessory,
}

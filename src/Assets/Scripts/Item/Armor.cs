/*
 * An equippable item with an ArmorClass, which CanEquip checks against the character class's
 * allowed armor.
 */
using UnityEngine;

public class Armor : EquippableItem
{
	public ArmorClass ArmorClass;
}

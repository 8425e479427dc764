/*
 * Weapon item with a class and damage type; its icon key is "icon_" plus the class asset name in
 * lowercase.
 */
using UnityEngine;


public class Weapon : EquippableItem
{
	public WeaponClass WeaponClass;
	public DamageTypes DamageType;

    public override string GetIconType()
    {
        return "icon_" + WeaponClass.name.ToLower();
    }
}

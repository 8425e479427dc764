/*
 * An asset that adds its stats, attributes and resistances to an equippable item and puts its own
 * asset name in front of the item's name. GetModifiers loads every modifier asset under
 * Items/Modifiers. Apply renames first and then calls the overridable ApplyEffect, so a subclass
 * can change the stat part while the renaming stays. For example, "Sharp" applied to "Sword" gives
 * "Sharp Sword"; applying it again adds a second prefix and adds the bonuses again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EquipmentModifier : ScriptableObject
{
	public int Level;
	public EquipmentModifierType Type;
	public CreatureState State;
	public CreatureAttributes Attributes;
	public CreatureResistances Resistances;

	public string Name
	{
		get { return name; }
	}

	public static IEnumerable<EquipmentModifier> GetModifiers()
	{
		return Array.ConvertAll(Resources.LoadAll("Items/Modifiers", typeof(EquipmentModifier)), o => (EquipmentModifier)o);
	}

	public void Apply(EquippableItem item)
	{
		item.name = Name + " " + item.name;
		ApplyEffect(item);
	}

	public virtual void ApplyEffect(EquippableItem item)
	{
		item.State = item.State + State;
		item.Attributes = item.Attributes + Attributes;
		item.Resistances = item.Resistances + Resistances;
	}
}

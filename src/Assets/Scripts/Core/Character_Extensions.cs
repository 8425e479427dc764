/*
 * Value containers for creature numbers and for equipment. CreatureAttributes, CreatureResistances
 * and CreatureState each offer a shallow Clone and element-wise +, - and scaling operators that
 * build new instances and leave their operands untouched. The first two run their loops through
 * enum-indexed Get and Set switches. EquipmentSet maps slots to items and refuses items whose
 * location does not fit a slot. It saves itself as a list of serialized item strings, one per slot
 * in enum order, and ReadXml reads them back by the same positions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class CreatureAttributes
{
	public int Strength;

	public int Endurance;

	public int Agility;

	public int Speed;

	public int Intelligence;

	public int Will;

	public CreatureAttributes Clone()
	{
		// Every field is an int, so a memberwise copy is fully independent of the source.
		return MemberwiseClone() as CreatureAttributes;
	}

	public int GetAttribute(Attribute attr)
	{
		switch (attr)
		{
		case Attribute.Agility:
			return Agility;
		case Attribute.Endurance:
			return Endurance;
		case Attribute.Intelligence:
			return Intelligence;
		case Attribute.Speed:
			return Speed;
		case Attribute.Strength:
			return Strength;
		case Attribute.Will:
			return Will;
		default:
			// Any value without a case throws, including Attribute.Count itself.
			throw new Exception("Unknown attribute " + attr.ToString());
		}
	}

	/// <summary>
	/// Unlike GetAttribute, an unknown attribute is ignored silently here.
	/// </summary>
	public void SetAttribute(Attribute attr, int val)
	{
		switch (attr)
		{
		case Attribute.Agility:
			Agility = val;
			break;
		case Attribute.Endurance:
			Endurance = val;
			break;
		case Attribute.Intelligence:
			Intelligence = val;
			break;
		case Attribute.Speed:
			Speed = val;
			break;
		case Attribute.Strength:
			Strength = val;
			break;
		case Attribute.Will:
			Will = val;
			break;
		}
	}

	public static CreatureAttributes operator +(CreatureAttributes l, CreatureAttributes r)
	{
		CreatureAttributes creatureAttributes = new CreatureAttributes();
		// Loops over enum values 0 to Count-1, so every value below Count must have a case in
		// GetAttribute or the loop throws.
		for (int i = 0; i < (int)Attribute.Count; i++)
		{
			Attribute attr = (Attribute)i;
			creatureAttributes.SetAttribute(attr, l.GetAttribute(attr) + r.GetAttribute(attr));
		}
		return creatureAttributes;
	}

	public static CreatureAttributes operator -(CreatureAttributes l, CreatureAttributes r)
	{
		CreatureAttributes creatureAttributes = new CreatureAttributes();
		for (int i = 0; i < (int)Attribute.Count; i++)
		{
			Attribute attr = (Attribute)i;
			creatureAttributes.SetAttribute(attr, l.GetAttribute(attr) - r.GetAttribute(attr));
		}
		return creatureAttributes;
	}

	public static CreatureAttributes operator *(CreatureAttributes l, float scale)
	{
		CreatureAttributes creatureAttributes = new CreatureAttributes();
		for (int i = 0; i < (int)Attribute.Count; i++)
		{
			Attribute attr = (Attribute)i;
			// Mathf.RoundToInt rounds halves to the even integer, so 5 * 0.5 gives 2 and 7 * 0.5
			// gives 4.
			creatureAttributes.SetAttribute(attr, Mathf.RoundToInt(l.GetAttribute(attr) * scale));
		}
		return creatureAttributes;
	}
}

[Serializable]
public class CreatureResistances
{
	public int Neutral;

	public int Fire;

	public int Water;

	public int Air;

	public int Earth;

	public int Light;

	public int Dark;

	/// <summary>
	/// All fields are ints, so the copy shares nothing with the source.
	/// </summary>
	public CreatureResistances Clone()
	{
		return MemberwiseClone() as CreatureResistances;
	}

	public int GetResistance(DamageTypes type)
	{
		switch (type)
		{
		case DamageTypes.Air:
			return Air;
		case DamageTypes.Dark:
			return Dark;
		case DamageTypes.Earth:
			return Earth;
		case DamageTypes.Fire:
			return Fire;
		case DamageTypes.Light:
			return Light;
		case DamageTypes.Neutral:
			return Neutral;
		case DamageTypes.Water:
			return Water;
		default:
			// Any value without a case throws, including DamageTypes.Count.
			throw new Exception("Unknown damage type " + type.ToString());
		}
	}

	/// <summary>
	/// An unknown type is ignored silently, unlike GetResistance.
	/// </summary>
	public void SetResistance(DamageTypes type, int val)
	{
		switch (type)
		{
		case DamageTypes.Air:
			Air = val;
			break;
		case DamageTypes.Dark:
			Dark = val;
			break;
		case DamageTypes.Earth:
			Earth = val;
			break;
		case DamageTypes.Fire:
			Fire = val;
			break;
		case DamageTypes.Light:
			Light = val;
			break;
		case DamageTypes.Neutral:
			Neutral = val;
			break;
		case DamageTypes.Water:
			Water = val;
			break;
		}
	}

	public static CreatureResistances operator +(CreatureResistances l, CreatureResistances r)
	{
		CreatureResistances creatureResistances = new CreatureResistances();
		// Every value from 0 to Count-1 must be one of the seven handled types, or GetResistance
		// throws partway through.
		for (int i = 0; i < (int)DamageTypes.Count; i++)
		{
			DamageTypes type = (DamageTypes)i;
			creatureResistances.SetResistance(type, l.GetResistance(type) + r.GetResistance(type));
		}
		return creatureResistances;
	}

	public static CreatureResistances operator -(CreatureResistances l, CreatureResistances r)
	{
		CreatureResistances creatureResistances = new CreatureResistances();
		for (int i = 0; i < (int)DamageTypes.Count; i++)
		{
			DamageTypes type = (DamageTypes)i;
			creatureResistances.SetResistance(type, l.GetResistance(type) - r.GetResistance(type));
		}
		return creatureResistances;
	}

	/// <summary>
	/// Each resistance is scaled and rounded half to even, so 3 * 0.5 gives 2 and 5 * 0.5 gives 2.
	/// </summary>
	public static CreatureResistances operator *(CreatureResistances l, float scale)
	{
		CreatureResistances creatureResistances = new CreatureResistances();
		for (int i = 0; i < (int)DamageTypes.Count; i++)
		{
			DamageTypes type = (DamageTypes)i;
			creatureResistances.SetResistance(type, Mathf.RoundToInt(l.GetResistance(type) * scale));
		}
		return creatureResistances;
	}
}

[Serializable]
public class CreatureState
{
	public int HP;

	public int MaxHP;

	public int MP;

	public int MaxMP;

	public int Attack;

	public int Defense;

	public int Dodge;

	public int Critical;

	public CreatureState Clone()
	{
		return MemberwiseClone() as CreatureState;
	}

	/// <summary>
	/// Current HP and MP are combined too, not only their maximums.
	/// </summary>
	public static CreatureState operator +(CreatureState l, CreatureState r)
	{
		CreatureState result = new CreatureState
		{
			HP = l.HP + r.HP,
			MaxHP = l.MaxHP + r.MaxHP,
			MP = l.MP + r.MP,
			MaxMP = l.MaxMP + r.MaxMP,
			Attack = l.Attack + r.Attack,
			Defense = l.Defense + r.Defense,
			Dodge = l.Dodge + r.Dodge,
			Critical = l.Critical + r.Critical
		};
		return result;
	}

	public static CreatureState operator -(CreatureState l, CreatureState r)
	{
		CreatureState result = new CreatureState
		{
			HP = l.HP - r.HP,
			MaxHP = l.MaxHP - r.MaxHP,
			MP = l.MP - r.MP,
			MaxMP = l.MaxMP - r.MaxMP,
			Attack = l.Attack - r.Attack,
			Defense = l.Defense - r.Defense,
			Dodge = l.Dodge - r.Dodge,
			Critical = l.Critical - r.Critical
		};
		return result;
	}

	public static CreatureState operator *(CreatureState l, float scale)
	{
		// Each field is rounded on its own, so MaxHP 15 scaled by 0.5 gives 8 and HP 13 gives 6.
		CreatureState result = new CreatureState
		{
			HP = Mathf.RoundToInt(l.HP * scale),
			MaxHP = Mathf.RoundToInt(l.MaxHP * scale),
			MP = Mathf.RoundToInt(l.MP * scale),
			MaxMP = Mathf.RoundToInt(l.MaxMP * scale),
			Attack = Mathf.RoundToInt(l.Attack * scale),
			Defense = Mathf.RoundToInt(l.Defense * scale),
			Dodge = Mathf.RoundToInt(l.Dodge * scale),
			Critical = Mathf.RoundToInt(l.Critical * scale)
		};
		return result;
	}
}

/// <summary>
/// As a struct it is copied on assignment, so SetItem changes only the instance it is called on.
/// </summary>
public struct EquipmentSet : IXmlSerializable
{
	public EquippableItem Head;

	public EquippableItem Torso;

	public EquippableItem Hands;

	public EquippableItem Feet;

	public EquippableItem MainHand;

	public EquippableItem OffHand;

	public EquippableItem Accessory;

	public EquippableItem GetItem(EquipmentSlots slot)
	{
		switch (slot)
		{
		case EquipmentSlots.Head:
			return Head;
		case EquipmentSlots.Torso:
			return Torso;
		case EquipmentSlots.Hands:
			return Hands;
		case EquipmentSlots.Feet:
			return Feet;
		case EquipmentSlots.MainHand:
			return MainHand;
		case EquipmentSlots.OffHand:
			return OffHand;
		case EquipmentSlots.Accessory:
			return Accessory;
		default:
			// Unknown slots, including Count, read as empty instead of throwing.
			return null;
		}
	}

	/// <summary>
	/// A null item always clears the slot. A non-null item whose Location does not fit the slot
	/// leaves the slot unchanged.
	/// </summary>
	public void SetItem(EquipmentSlots slot, EquippableItem item)
	{
		switch (slot)
		{
		case EquipmentSlots.Head:
			if (null == item || EquipmentType.Head == item.Location)
			{
				Head = item;
			}
			break;
		case EquipmentSlots.Torso:
			if (null == item || EquipmentType.Torso == item.Location)
			{
				Torso = item;
			}
			break;
		case EquipmentSlots.Hands:
			if (null == item || EquipmentType.Hands == item.Location)
			{
				Hands = item;
			}
			break;
		case EquipmentSlots.Feet:
			if (null == item || EquipmentType.Feet == item.Location)
			{
				Feet = item;
			}
			break;
		case EquipmentSlots.MainHand:
			// The main hand takes one-handed and two-handed weapons alike; the off hand below
			// takes only shields.
			if (null == item || EquipmentType.Weapon == item.Location || EquipmentType.Weapon2H == item.Location)
			{
				MainHand = item;
			}
			break;
		case EquipmentSlots.OffHand:
			if (null == item || EquipmentType.Shield == item.Location)
			{
				OffHand = item;
			}
			break;
		case EquipmentSlots.Accessory:
			if (null == item || EquipmentType.Accessory == item.Location)
			{
				Accessory = item;
			}
			break;
		}
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		reader.MoveToContent();
		// An empty element has no end tag, so ReadEndElement runs only for a non-empty one.
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		if (!empty)
		{
			List<string> list = XmlReaderEx.Read<List<string>>(reader);
			// The list must hold at least one entry per slot, in the order WriteXml uses, or
			// indexing fails.
			for (int i = 0; i < (int)EquipmentSlots.Count; i++)
			{
				// An empty string marks a vacant slot. Deserialized items are still filtered by
				// SetItem's location check.
				if (string.Empty != list[i])
				{
					EquippableItem item = (EquippableItem)ItemGenerator.DeserializeItem(list[i]);
					SetItem((EquipmentSlots)i, item);
				}
			}
			reader.ReadEndElement();
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		// Writes exactly one entry per slot in enum order, empty for a vacant slot, so ReadXml can
		// match entries to slots by position.
		List<string> list = new List<string>((int)EquipmentSlots.Count);
		for (int i = 0; i < (int)EquipmentSlots.Count; i++)
		{
			EquippableItem item = GetItem((EquipmentSlots)i);
			if (null != item)
			{
				list.Add(ItemGenerator.SerializeItem(item));
			}
			else
			{
				list.Add(string.Empty);
			}
		}
		XmlWriterEx.Write<List<string>>(writer, list);
	}
}

/*
 * Holds the class data behind creatures, and a registry that survives scene loads and looks
 * classes up by asset name. A CharacterClass drives level-ups: it carries over excess XP, adds
 * fixed stat bonuses, spreads attribute points at random or adds a given set, teaches skills
 * unlocked at the new level and recomputes stats. It also moves a character into itself,
 * unequipping items the new class forbids, and checks whether a character may make that switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClassManager : MonoBehaviour
{
	public List<CharacterClass> Classes;

	public List<MonsterClass> Monsters;

	public static ClassManager Instance;

	private void Awake()
	{
		// Later copies leave Instance untouched, so the first ClassManager to wake stays the
		// shared one.
		if (null == Instance)
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	public CharacterClass FindClass(string name)
	{
		// Returns null when no class has that name.
		return Classes.Find((CharacterClass c) => c.Name == name);
	}
}

[Serializable]
public class CharacterClass : ScriptableObject
{
	public string Race;

	public string[] Sexes;

	public Attribute PrimaryAttribute;

	public Attribute SecondaryAttribute;

	public int XpModifier = 100;

	public int StatPoints = 5;

	public CreatureState BaseState;

	public CreatureState LevelUpBonus;

	public CreatureResistances BaseResistances;

	public Skill BaseAttack;

	public bool ImmuneToStun;

	public List<WeaponClass> AllowedWeapons;

	public List<ArmorClass> AllowedArmor;

	public List<ClassSkill> ClassSkills;

	public List<EquippableItem> StartingEquipment;

	public ClassRescrictions Restrictions;

	public string Name => base.name;

	public void LevelUp(Creature c, CreatureAttributes levelUpAttr)
	{
		// Carries over the XP beyond the threshold, clamped so it never goes below zero.
		c.XP = (long)Mathf.Max(0f, c.XP - c.NextLevelXP);
		c.Level++;
		c.BaseStats.Attack += LevelUpBonus.Attack;
		c.BaseStats.Defense += LevelUpBonus.Defense;
		c.BaseStats.Dodge += LevelUpBonus.Dodge;
		c.BaseStats.Critical += LevelUpBonus.Critical;
		c.BaseStats.MaxHP += LevelUpBonus.MaxHP;
		c.BaseStats.MaxMP += LevelUpBonus.MaxMP;
		if (levelUpAttr == null)
		{
			// Random spending is capped by StatPoints: primary gets 2 or 3, secondary 1 or 2,
			// every other attribute 0 or 1, each trimmed to what remains. With the default 5,
			// rolls of 3 and 2 leave nothing for the rest.
			int remainingPoints = c.Class.StatPoints;
			int primaryBonus = UnityEngine.Random.Range(2, 4);
			primaryBonus = Mathf.Min(primaryBonus, remainingPoints);
			remainingPoints -= primaryBonus;
			c.BaseAttributes.SetAttribute(c.Class.PrimaryAttribute, c.BaseAttributes.GetAttribute(c.Class.PrimaryAttribute) + primaryBonus);
			int secondaryBonus = UnityEngine.Random.Range(1, 3);
			secondaryBonus = Mathf.Min(secondaryBonus, remainingPoints);
			remainingPoints -= secondaryBonus;
			c.BaseAttributes.SetAttribute(c.Class.SecondaryAttribute, c.BaseAttributes.GetAttribute(c.Class.SecondaryAttribute) + secondaryBonus);
			for (int i = 0; i < (int)Attribute.Count; i++)
			{
				Attribute attribute = (Attribute)i;
				if (attribute != c.Class.PrimaryAttribute && attribute != c.Class.SecondaryAttribute)
				{
					int bonus = UnityEngine.Random.Range(0, 2);
					bonus = Mathf.Min(bonus, remainingPoints);
					remainingPoints -= bonus;
					int val = c.BaseAttributes.GetAttribute(attribute) + bonus;
					c.BaseAttributes.SetAttribute(attribute, val);
				}
			}
		}
		else
		{
			// A chosen allocation is added as given and is not checked against StatPoints.
			c.BaseAttributes += levelUpAttr;
		}
		// Passing the new level as both bounds teaches only skills unlocked exactly at that level.
		TeachSkills(c, broadcast: false, c.Level, c.Level);
		c.UpdateStats();
	}

	public void TeachSkills(Creature c, bool broadcast, int minLevel, int maxLevel)
	{
		foreach (ClassSkill classSkill in ClassSkills)
		{
			if (classSkill.Skill != null && classSkill.Level >= minLevel && classSkill.Level <= maxLevel)
			{
				c.TeachSkill(classSkill.Skill, broadcast);
			}
		}
	}

	public void SwitchClass(Character c)
	{
		if (c.Class == this)
		{
			return;
		}
		c.Class = this;
		c.BaseResistances = BaseResistances;
		MessageLog.AddMessage(c.Name + " is now a " + Name);
		// Teaches every class skill from level 0 up to the current level, with broadcast on.
		TeachSkills(c, broadcast: true, 0, c.Level);
		for (int i = 0; i < (int)EquipmentSlots.Count; i++)
		{
			EquipmentSlots slot = (EquipmentSlots)i;
			EquippableItem item = c.Equipment.GetItem(slot);
			// Items the new class can no longer equip are taken off and moved to the inventory.
			if (null != item && !item.CanEquip(c, slot))
			{
				c.Equipment.SetItem(slot, null);
				Game.Inventory.Add(item);
			}
		}
		c.UpdateStats();
		c.PortraitBackground = null;
	}

	public bool MeetRestrictions(Character c)
	{
		// A character can never switch into the class it already has.
		if (c.Class == this)
		{
			return false;
		}
		if (Restrictions == null)
		{
			return true;
		}
		bool meetsLevel = c.Level >= Restrictions.MinLevel;
		// An empty AllowedClasses list accepts any class; every RequiredSkills entry must be among
		// the character's skills.
		bool classAllowed = Restrictions.AllowedClasses.Count == 0 || Restrictions.AllowedClasses.Contains(c.Class);
		bool hasSkills = true;
		foreach (Skill requiredSkill in Restrictions.RequiredSkills)
		{
			if (!c.Skills.Contains(requiredSkill))
			{
				hasSkills = false;
				break;
			}
		}
		return meetsLevel && classAllowed && hasSkills;
	}
}

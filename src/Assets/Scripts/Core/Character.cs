/*
 * A player-side creature with a portrait. CreatePlayer rolls attributes, zeroes resistances, adds
 * the given skills and replays class level-ups from zero up to the target level before healing to
 * full. Equipping checks the item against its own slot, moves any displaced item into the shared
 * game inventory and recomputes stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

public class Character : Creature
{
	public PortraitSettings Portrait;

	/// <summary>
	/// XmlSerializer needs this parameterless constructor to create instances.
	/// </summary>
	public Character()
	{
	}

	protected Character(CharacterClass characterClass, PortraitSettings portrait) : base(characterClass)
	{
		Portrait = portrait;
	}

	[XmlIgnore]
	public TextureAtlasEntry PortraitBackground { get; set; }

	[XmlIgnore]
	public Texture2D PortraitTexture { get; set; }

	public static Character CreatePlayer(CharacterClass playerClass, int level, List<Skill> skills, PortraitSettings portrait)
	{
		Character character = new Character(playerClass, portrait);
		character.Name = NameGenerator.GeneratePlayerName();
		character.BaseStats = character.Class.BaseState.Clone();
		character.BaseResistances = character.Class.BaseResistances.Clone();
		character.BaseAttributes = new CreatureAttributes();
		for (int i = 0; i < (int)Attribute.Count; i++)
		{
			// Random.Range excludes its int upper bound, so these are three six-sided dice and
			// each attribute lies in 3 to 18.
			int attr = UnityEngine.Random.Range(1, 7) + UnityEngine.Random.Range(1, 7) + UnityEngine.Random.Range(1, 7);
			character.BaseAttributes.SetAttribute((Attribute)i, attr);
		}
		character.BaseResistances = new CreatureResistances();
		for (int i = 1; i < (int)DamageTypes.Count; i++)
		{
			character.BaseResistances.SetResistance((DamageTypes)i, 0);
		}
		character.BaseResistances.SetResistance(DamageTypes.Neutral, 0);
		if (skills != null)
		{
			character.Skills.AddRange(skills);
		}
		character.Level = 0;
		// Each LevelUp(null) lets the class spend stat points at random and teach that level's
		// skills, so level 3 means three level-ups from 0.
		for (int i = 0; i < level; i++)
		{
			character.LevelUp(null);
		}
		character.UpdateStats();
		character.Heal();
		return character;
	}

	public void SetStartingEquipment()
	{
		foreach (EquippableItem template in Class.StartingEquipment)
		{
			EquippableItem item = ItemGenerator.Instantiate<EquippableItem>(template);
			EquipItem(item);
		}
		UpdateStats();
		Heal();
	}

	public void EquipItem(EquippableItem item)
	{
		// An item that fails CanEquip is ignored, with nothing returned or logged.
		if (item.CanEquip(this, item.GetSlot()))
		{
			EquipmentSlots slot = item.GetSlot();
			Item current = Equipment.GetItem(slot);
			if (null != current)
			{
				Game.Inventory.Add(current);
			}
			Equipment.SetItem(slot, item);
			UpdateStats();
		}
	}

	public void LevelUp(CreatureAttributes attr)
	{
		Class.LevelUp(this, attr);
		Heal();
	}
}

/*
 * Extends a class with monster data and with level formulas for XP, gold and item drop chance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DroppableItem
{
	public float DropRate;

	public Item Item;
}

public class MonsterClass : CharacterClass
{
	public Transform Monster;

	public string SpritePrefix;

	public string SpritePrefixSide;

	public string SpritePrefixRear;

	public CreatureAttributes BaseAttributes;

	public int Level;

	public List<DroppableItem> DroppableItems;

	public MonsterBehaviourSet Behaviour;

	public int GetXpValue(int monsterLevel)
	{
		// Level 4 gives 4^1.6 ≈ 9.19, times 25 is about 229.7, truncated to 229.
		return (int)(Mathf.Pow(monsterLevel, 1.6f) * 25f);
	}

	public int GetGoldValue(int monsterLevel)
	{
		// Level 5 gives (1 + 5) * 5 * 2 = 60 gold.
		return (1 + monsterLevel) * monsterLevel * 2;
	}

	public float GetItemDropRate(int monsterLevel)
	{
		// Level 4 gives 2 * 0.012 = 0.024.
		return Mathf.Sqrt(monsterLevel) * 0.012f;
	}
}

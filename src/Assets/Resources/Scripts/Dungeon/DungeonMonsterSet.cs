/*
 * Asset pairing one boss monster class with a list of ordinary monster classes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class DungeonMonsterSet : ScriptableObject
{
	public MonsterClass Boss;

	public List<MonsterClass> Monsters;
}

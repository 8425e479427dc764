/*
 * Asset that holds the battle actions a weapon class shows on a hit and on a miss.
 */
using UnityEngine;

public class WeaponClass : ScriptableObject
{
	public BattleAction Attack;
	public BattleAction Miss;
}

/*
 * Creature life states, ordered Alive, KO, Dead, Destroyed.
 */
using System;

[Serializable]
public enum CreatureStatus
{
	Alive,
	KO,
	Dead,
	Destroyed
}

/*
 * Damage elements; Count comes after Dark, so its value is seven, the number of types.
 */
using System;

[Serializable]
public enum DamageTypes
{
	Neutral,
	Fire,
	Water,
	Air,
	Earth,
	Light,
	Dark,
	Count
};

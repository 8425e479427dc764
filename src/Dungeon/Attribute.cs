/*
 * Character attributes; Count comes after the last one, so its value is six, the number of
 * attributes.
 */
using System;

[Serializable]
public enum Attribute
{
	Strength,
	Endurance,
	Agility,
	Speed,
	Intelligence,
	Will,
	Count
}

/*
 * Terrain kinds; Count comes after Void, so its value is eight, the number of kinds.
 */
using System;

[Serializable]
public enum TerrainType
{
	Water,
	Grass,
	Sand,
	Hills,
	Mountains,
	Forest,
	Swamp,
	Void,
	Count,
}

/*
 * Bundle of settings for one dungeon look: lighting and fog, object counts, part and monster sets,
 * music, plus an artifact prefab and clutter prefabs.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

[Serializable]
public class DungeonEnvironment
{
	public float AmbientLight;
	public Color FogColor;
	public float FogStart;
	public float FogEnd;
}

[Serializable]
public class DungeonObjectDistribution
{
	public int Treasure;
	public int QualityTreasure;
	public int SpecialTreasure;
	public int TrapCount;
	public int MonsterCount;
}

[Serializable]
public class DungeonStyle : ScriptableObject
{
	public DungeonGenerationSettings Settings;
	public DungeonEnvironment Environment;
	public DungeonPartSet Parts;
	public DungeonObjectDistribution Distribution;
	public DungeonMonsterSet MonsterSet;
	public AudioClip Music;

	public Transform Artifact;
	public Transform[] Clutter;

	/// <summary>
	/// Searches Clutter first, then the Artifact, then defers to Parts. A clutter prefab therefore
	/// shadows a part with the same name. Artifact is compared only when it is assigned.
	/// </summary>
	public Transform FindPartByName(string name) {
		Transform part = Array.Find(Clutter, t => t.name == name);
		if(null == part && null != Artifact && Artifact.name == name) {
			part = Artifact;
		}
		if (null == part) {
			part = Parts.FindPartByName(name);
		}
		return part;
	}
}

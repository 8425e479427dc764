/*
 * Asset type for town buildings: its costs, upkeep, requirements, fame level and the dialog it
 * opens. GetTypes loads every BuildingType under Resources/Buildings once and caches the result.
 * FindType searches that cache by asset name and gives null if none matches.
 */
using UnityEngine;
using System;

public class BuildingType : ScriptableObject
{
	public string Description;
	public string WorldIconName;
	public bool Unique;
	public bool Constructable;
	public int FameLevel;
	public BuildingType[] Requires;
	public TownResources[] Costs;
	public TownResources Maintainance;
	public UIDialog Dialog;

	public string Name { get { return name; } }

	public static BuildingType[] GetTypes()
	{
		if(s_types == null)
		{
			s_types = Array.ConvertAll(Resources.LoadAll("Buildings", typeof(BuildingType)), o => (BuildingType)o);
		}
		return s_types;
	}

	private static BuildingType[] s_types = null;

	public static BuildingType FindType(string name)
	{
		return Array.Find(GetTypes(), t => t.Name == name);
	}
}

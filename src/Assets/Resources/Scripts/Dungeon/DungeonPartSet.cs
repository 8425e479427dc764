/*
 * Asset that groups the prefab transforms a dungeon is built from, with a lookup of any piece by
 * its object name.
 */
using System;
using UnityEngine;

public class DungeonPartSet : ScriptableObject
{
	public Transform[] Walls;
	public Transform[] Corners;
	public Transform[] Caps;
	public Transform[] Floors;
	public Transform[] Ceilings;
	public Transform PartDoor;
	public Transform LockedDoor;
	public Transform Archway;
	public Transform FloorSwitch;
	public Transform WallSwitch;
	public Transform PartEntrance;
	public Transform PartExit;
	public Transform StairsUp;
	public Transform StairsDown;
	public Transform[] Traps;
	public Transform[] Misc;


	/// <summary>
	/// Lookup order sets precedence when names repeat: the single special parts come first, then
	/// Traps, then Misc, then the structural arrays, and the first match wins. When nothing
	/// matches, the result is null.
	/// </summary>
	public Transform FindPartByName(string name) {
		if (PartDoor.name == name) {
			return PartDoor;
		}
		if (LockedDoor.name == name) {
			return LockedDoor;
		}
		if (Archway.name == name) {
			return Archway;
		}
		if (FloorSwitch.name == name) {
			return FloorSwitch;
		}
		if (WallSwitch.name == name) {
			return WallSwitch;
		}
		if (PartEntrance.name == name) {
			return PartEntrance;
		}
		if (PartExit.name == name) {
			return PartExit;
		}
		if (StairsUp.name == name) {
			return StairsUp;
		}
		if (StairsDown.name == name) {
			return StairsDown;
		}
		Transform part = Array.Find(Traps, t => t.name == name);
		if(null != part) {
			return part;
		}
		part = Array.Find(Misc, t => t.name == name);
		if (null != part) {
			return part;
		}
		// Each ?? moves on to the next array only when the previous Array.Find found nothing.
		part = 
			Array.Find(Walls, t => t.name == name)
			?? Array.Find(Corners, t => t.name == name)
			?? Array.Find(Caps, t => t.name == name)
			?? Array.Find(Floors, t => t.name == name)
			?? Array.Find(Ceilings, t => t.name == name);
		return part;
	}
}

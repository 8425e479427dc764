/*
 * Acts as a dungeon that earns income once cleared. Completing it marks it cleared, and every turn
 * after that it adds 100 gold or 1 crystal to world resources, depending on its mine type.
 * NextTurn does not call the base, so a mine never spawns monsters or reopens after ClearTime.
 */
using UnityEngine;


public class MineWorldObject : DungeonWorldObject
{	 	
	public MineWorldObject()
	{
	}
		
	public MineWorldObject(WorldObjectType type, Point pos) : base(type, pos)
	{
		// Replaces the base level, so a mine's level comes from distance alone, without the type's
		// DifficultyAdjustment.
		Level = CalculateLevelFromDistance(Position);

		Debug.Log("Mine at " + pos + " : LV " + Level);
	}
		
	WorldMineType MineType
	{
		get
		{
			return (WorldMineType) Type;
		}
	}
		
	public override void NextTurn()
	{		
		if (Cleared)
		{
			WorldMineType type = (WorldMineType) Type;
			switch (type.MineType)
			{
				case MineResource.Gold:
					Game.World.Resources.Gold += 100;
					break;
				case MineResource.Crystal:
					Game.World.Resources.Crystal += 1;
					break;			
			}		
		}
	}
	
	protected override void DungeonExited(WorldParty party, AdventureResult result)
	{
		base.DungeonExited(party, result);
		
		// Check to see how much of this mine was discovered to see if it counts as cleared
		if (result == AdventureResult.Completed)
		{
			Cleared = true;			
			Icon = 1; // Clear		
		}
	}
	
	public override string Description
	{
		get
		{
			if (Cleared)
			{
				// Cleared mines show the mine text rather than the dungeon's clear description.
				return MineType.MineDescription;
			}
			else
			{
				return base.Description;
			}
		}
	}
}

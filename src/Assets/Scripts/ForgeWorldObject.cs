using UnityEngine;


/// <summary>
/// Starts cleared and yields a resource every cleared turn. Completing the "Main Elements" quest
/// reopens it.
/// </summary>
public class ForgeWorldObject : DungeonWorldObject
{
	public ForgeWorldObject()
	{
	}
		
	public ForgeWorldObject(WorldObjectType type, Point pos) : base(type, pos)
	{
		Cleared = true;
		
		// Clear by default
		Icon = 1;
	}
		
	WorldMineType MineType
	{
		get
		{
			return (WorldMineType) Type;
		}
	}
		
	/// <summary>
	/// Does not call base.NextTurn, so there are no monster spawns and no clear-time reset.
	/// </summary>
	public override void NextTurn()
	{		
		if (Cleared)
		{
			WorldMineType type = (WorldMineType) Type;
			// Only Gold (+100) and Crystal (+1) yield anything; Type must be a WorldMineType.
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
	
	public override void QuestComplete(Quest q)
	{
		base.QuestComplete(q);
		
		if (q.Type.name == "Main Elements")
		{
			Icon = 0; // Flag
			Cleared = false;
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
}

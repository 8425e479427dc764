/*
 * Gives each target a timed buff that turns on monster display on every player's map, then turns
 * it off with a message when the buff ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class DetectMonstersSkill : Skill
{
	public int Duration = 50;
	public int DurationPerLevel = 50;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		// The defaults give 50 + 50 × level, for example 100 at level 1.
		int duration = Duration + DurationPerLevel * skillLevel;
		
		foreach(Creature tgt in targets)
		{
			// apply state
			tgt.AddBuff(new Buff()
			            {
				Duration = duration,
				OnApply = (Buff b, Creature c) =>
				{
					foreach(Transform player in Dungeon.Instance.Players)
					{
						MapUI mapUI = player.GetComponent<MapUI>();
						mapUI.ShowMonsters = true;
					}
				},
				OnEnd = (Buff b, Creature c) =>
				{
					MessageLog.AddMessage("Detect Monsters has ended.");
					// Clears the flag for every player even if another copy of this buff is still
					// running.
					foreach(Transform player in Dungeon.Instance.Players)
					{
						MapUI mapUI = player.GetComponent<MapUI>();
						mapUI.ShowMonsters = false;
					}
				},
				OnUpdate = (Buff b, Creature c) =>
				{
				},
			});
		}
	}
}

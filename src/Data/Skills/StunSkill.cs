/*
 * Delays each target's next command, unless the target's class is immune to stuns. It logs either
 * outcome and optionally spawns an effect on stunned targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class StunSkill : Skill
{
	public Transform Action;
	public int StunTime;
	public int StunTimePerLevel;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
		
		// Example: StunTime 20 and StunTimePerLevel 5 at level 2 give 30.
		int stunTime = StunTime + StunTimePerLevel*skillLevel;
		
		foreach(Creature target in targets)
		{
			if(target.Class.ImmuneToStun)
			{
				MessageLog.AddMessage(target.Name + " cannot be stunned");
			}
			else
			{
				manager.DelayCommand(target, stunTime);
				MessageLog.AddMessage(executor.Name + " stuns " + target.Name);
					
				// Check for a stun animation
				if(null != Action)
				{
					SpawnAction(manager, executor, Action, target);
				}
			}
		}		
	}
}

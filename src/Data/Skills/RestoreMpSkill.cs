/*
 * Restores a varied amount of MP to each target, clamped to 0..MaxMP. It logs the real gain unless
 * Silent, and optionally spawns an effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class RestoreMpSkill : Skill
{
	public int MpRestored;
	public int MpRestoredPerLevel;
	public float Variance;
	public Transform Action;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
		
		foreach(Creature target in targets)
		{
			int restored = MpRestored + MpRestoredPerLevel * skillLevel;
			// Example: 40 restored with Variance 0.1 rolls between 36 and 44.
			int varRestored = (int)Random.Range(restored * (1 - Variance),
							   				    restored * (1 + Variance));

			int oldMP = target.Stats.MP;
			int newMP = Mathf.Clamp(target.Stats.MP + varRestored, 0, target.Stats.MaxMP);
			// The reported amount is the clamped gain: a target at 95 of 100 MP given 10 reports
			// 5.
			int finalRestored = newMP - oldMP;
			
			target.Stats.MP = Mathf.Clamp(target.Stats.MP + varRestored, 0, target.Stats.MaxMP);
			
			// Deal with verbose output
			if(!Silent)
			{
				// A null executor or a self-target gets the message without a caster name.
				if(executor == null || executor == target)
				{
					MessageLog.AddMessage(target.Name + " restores " + finalRestored + " MP");
				}
				else
				{
					MessageLog.AddMessage(executor.Name + " restores " + finalRestored +
					                      	    " MP to " + target.Name);
				}
			}
			
			// Check for a healing animation
			if(null != Action)
			{
				SpawnAction(manager, executor, Action, target);
			}
		}
	}
}

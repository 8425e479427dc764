/*
 * Queues several attacks, each as its own battle event that runs the wrapped AttackSkill. Each
 * event gets a delay of AttackDelay times its position in the sequence.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiAttackSkill : Skill
{
	public int NumBaseAttacks;
	public int NumLevelsPerAttack;
	public Skill AttackSkill;
	public int AttackDelay = -10;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
		
		int numAttacks = NumBaseAttacks;
		
		if(NumLevelsPerAttack > 0)
		{
			// Example: 2 base attacks, 3 levels per attack and skill level 7 give 2 + 7/3 = 4
			// attacks.
			numAttacks += skillLevel/NumLevelsPerAttack;
		}
		
		int maxDelay = 0;
		
		for(int i=0;i<numAttacks;++i)
		{
			int delay = AttackDelay * (1+i);
			// With the default negative AttackDelay every delay is below zero, so maxDelay stays
			// 0.
			maxDelay = Mathf.Max(maxDelay, delay);
			manager.AddEvent(new BattleEventSkill(executor, targets, this.AttackSkill), delay);
		}
		
		manager.DelayCommand(executor, maxDelay);
	}
}

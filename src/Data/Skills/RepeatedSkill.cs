/*
 * Applies a wrapped skill to each target over time. Each target gets a buff named after this
 * skill, and the buff's update callback queues the wrapped skill on that target alone. Unless
 * Delay is set, the skill also fires once straight away.
 */
using System.Collections.Generic;

public class RepeatedSkill : Skill
{	
	public Skill Skill;
	public bool Delay;
	public int Duration;
	public int DurationPerLevel;

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
		
		// Example: Duration 3 and DurationPerLevel 1 at level 2 last 5.
		int duration = Duration + DurationPerLevel * skillLevel;

		foreach(Creature target in targets)
		{
			List<Creature> skillTargets = new List<Creature>();
			skillTargets.Add(target);
			
			target.AddBuff(new Buff { Skill = this.Name, Duration = duration, 
								   	  OnApply = delegate(Buff b, Creature c){},
								   	  OnEnd = delegate(Buff b, Creature c){},
								   	  OnUpdate = delegate(Buff b, Creature c)
								   	  {
										manager.AddEvent(new BattleEventSkill(executor, skillTargets, this.Skill));
			    					  }});

			if(!Delay)
			{
				manager.AddEvent(new BattleEventSkill(executor, skillTargets, this.Skill));
			}
		}
	}
}

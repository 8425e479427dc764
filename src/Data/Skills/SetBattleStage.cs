/*
 * Posts the base message, then sets the battle manager's Stage to the configured value.
 */
using System.Collections.Generic;

public class SetBattleStage : Skill
{
	public int Stage;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);
		manager.Stage = Stage;
	}
}

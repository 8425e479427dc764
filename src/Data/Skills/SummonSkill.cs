/*
 * Summons MonsterCount monsters of MonsterType into empty slots of the executor's group, found via
 * the PartyComponent on the executor object's parent. Each summon uses the executor's level, joins
 * the battle as a non-player creature and gets the base message and the optional effect. Attempts
 * that find no free slot are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class SummonSkill : Skill
{
	public Transform Action;
	public MonsterClass MonsterType;
	public int MonsterCount = 1;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		Transform groupTransform = executor.Object.transform.parent;
		PartyComponent partyComponent = groupTransform.GetComponent<PartyComponent>();

		for(int i=0;i<MonsterCount;++i)
		{
			BattleSlot slot = partyComponent.Party.FindEmptySlot();

			if(BattlePosition.None != slot.Position && BattleRow.None != slot.Row)
			{
				base.Execute(manager, skillLevel, executor, targets);

				Creature c = Dungeon.Instance.AddMonsterToParty(partyComponent, MonsterType, executor.Level, slot);
				manager.AddCreatureToBattle(c, false);
				MessageLog.AddMessage(executor.Name + " summons  " + c.Name);

				if(Action != null)
				{
					SpawnAction(manager, executor, Action, c);
				}
			}
		}
	}
}

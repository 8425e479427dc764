/*
 * Lets a monster copy itself into free slots of its own group, found through the PartyComponent on
 * the executor object's parent. Each of MonsterCount attempts that finds a slot creates a monster
 * of the same class and level. The copy joins the battle as a non-player creature and can get an
 * effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReplicateSkill : Skill
{
	public Transform Action;
	public int MonsterCount = 1;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		Monster mon = executor as Monster;
		MonsterClass monsterClass = mon.MonsterClass;
		Transform groupTransform = executor.Object.transform.parent;
		PartyComponent partyComponent = groupTransform.GetComponent<PartyComponent>();

		for(int i=0;i<MonsterCount;++i)
		{
			BattleSlot slot = partyComponent.Party.FindEmptySlot();

			if(BattlePosition.None != slot.Position && BattleRow.None != slot.Row)
			{
				// The base message is posted once per successful copy, so two copies post it
				// twice.
				base.Execute(manager, skillLevel, executor, targets);

				Creature c = Dungeon.Instance.AddMonsterToParty(partyComponent, monsterClass, executor.Level, slot);
				manager.AddCreatureToBattle(c, false);
				MessageLog.AddMessage(executor.Name + " replicates!");

				if(Action != null)
				{
					SpawnAction(manager, executor, Action, c);
				}
			}
		}
	}
}

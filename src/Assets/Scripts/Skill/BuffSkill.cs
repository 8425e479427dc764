/*
 * Applies a combat-only timed buff whose duration and stat, attribute and resistance changes grow
 * linearly with skill level. The values are computed once per cast and captured by the callbacks,
 * so OnEnd subtracts exactly what OnApply added.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffSkill : Skill
{
	public Transform Action;
	public int Duration;
	public int DurationPerLevel;
	public CreatureState StatsBuff;
	public CreatureAttributes AttributeBuff;
	public CreatureResistances ResistanceBuff;
	public CreatureState StatsBuffPerLevel;
	public CreatureAttributes AttributeBuffPerLevel;
	public CreatureResistances ResistanceBuffPerLevel;

	/// <summary>
	/// Any single positive component makes it a buff, so a mix like Attack +2 and Defense -3
	/// reports "strengthened"; values that are all zero or negative report "weakened".
	/// </summary>
	private bool IsBuff(CreatureState buffState, CreatureAttributes buffAttributes, CreatureResistances buffResistance)
	{
		if(buffState.Attack > 0 ||
		   buffState.Defense > 0 ||
		   buffState.Dodge > 0)
		{
			return true;
		}

		for(int i = 0; i < (int)Attribute.Count; ++i)
		{
			if(buffAttributes.GetAttribute((Attribute)i) > 0)
			{
				return true;
			}
		}

		for(int i = 0; i < (int)DamageTypes.Count; ++i)
		{
			if(buffResistance.GetResistance((DamageTypes)i) > 0)
			{
				return true;
			}
		}

		return false;
	}
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		// Example: Duration 3 and DurationPerLevel 1 at level 2 give 5.
		int duration = Duration + DurationPerLevel * skillLevel;
		CreatureState buffState = StatsBuff + (StatsBuffPerLevel * skillLevel);
		CreatureAttributes buffAttributes = AttributeBuff + (AttributeBuffPerLevel * skillLevel);
		CreatureResistances buffResistance = ResistanceBuff + (ResistanceBuffPerLevel * skillLevel);
		bool buff = IsBuff(buffState, buffAttributes, buffResistance);
		
		foreach(Creature tgt in targets)
		{
			// apply state
			tgt.AddBuff(new Buff()
			            {
				Skill = Name,
				Duration = duration,
				CombatOnly = true,
				OnApply = (Buff b, Creature c) =>
				{
					// UpdateStats runs after each change so derived stats reflect the new modifier
					// totals.
					c.ModStats += buffState;
					c.ModAttributes += buffAttributes;
					c.ModResistances += buffResistance;
					c.UpdateStats();
				},
				OnEnd = (Buff b, Creature c) =>
				{
					c.ModStats -= buffState;
					c.ModAttributes -= buffAttributes;
					c.ModResistances -= buffResistance;
					c.UpdateStats();
					MessageLog.AddMessage(Name + " has expired on " + c.Name);
				},
				OnUpdate = (Buff b, Creature c) =>
				{
				},
			});
			
			// The message depends on the cast's combined values, not on the target.
			if(buff)
			{
				MessageLog.AddMessage(tgt.Name + " is strengthened");
			}
			else
			{
				MessageLog.AddMessage(tgt.Name + " is weakened");
			}

			// action
			if(null != Action)
			{
				SpawnAction(manager, executor, Action, tgt);
			}
		}
	}
}

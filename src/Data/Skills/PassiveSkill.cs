/*
 * Base for skills that are never executed directly, so Execute only logs an error. Subclasses hook
 * into UpdateTurn and the three Apply methods. By default these do nothing or return their input
 * unchanged, so a subclass can override just one.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveSkill : Skill
{
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		Debug.LogError("Cannot execute passive skill: "+this.Name);
	}
	
	public virtual void UpdateTurn(BattleManager manager, Creature executor)
	{
	}
	
	public virtual CreatureState ApplyToStats(CreatureState stats)
	{
		return stats;
	}
	
	public virtual CreatureAttributes ApplyToAttributes(CreatureAttributes attr)
	{
		return attr;
	}
	
	public virtual CreatureResistances ApplyToResistances(CreatureResistances resist)
	{
		return resist;
	}
}

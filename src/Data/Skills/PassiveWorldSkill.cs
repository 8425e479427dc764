/*
 * Passive skill for world-map play: each NextWorldTurn adds MovementBonus to the party's movement
 * points. Executing it in battle only logs an error.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveWorldSkill : PassiveSkill
{
	public int MovementBonus;
	
	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		Debug.LogError("Cannot execute passive skill: "+this.Name);
	}

	public virtual void NextWorldTurn(WorldParty party)
	{
		party.MovementPoints += MovementBonus;
	}
}

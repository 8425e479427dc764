/*
 * Passive skill that adds fixed stat, attribute and resistance bonuses. Each override returns its
 * input combined with the matching buff field through that type's + operator.
 */
using UnityEngine;

public class PassiveBuffSkill : PassiveSkill
{
	public CreatureState StatsBuff;
	public CreatureAttributes AttributeBuff;
	public CreatureResistances ResistanceBuff;

	public override CreatureState ApplyToStats(CreatureState stats)
	{
		return stats + StatsBuff;
	}
	
	public override CreatureAttributes ApplyToAttributes(CreatureAttributes attr)
	{
		return attr + AttributeBuff;
	}
	
	public override CreatureResistances ApplyToResistances(CreatureResistances resist)
	{
		return resist + ResistanceBuff;
	}
}

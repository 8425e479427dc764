/*
 * Where a skill can be used, as flags; Anywhere is 1|2|4 = 7.
 */
using System;

[Serializable, Flags]
public enum SkillType
{
	Adventure = 1,
	Combat = 2,
	World = 4,
	CombatAndAdventure = Adventure | Combat,
	NonCombat = Adventure | World,
	Anywhere = Adventure | Combat | World,
}

/*
 * A skill and its cost, serializable so that a trainer type's Skills list can hold it as asset
 * data.
 */
using System;

[Serializable]
public class TrainerSkill
{
	public Skill Skill;
	public int Cost;
}

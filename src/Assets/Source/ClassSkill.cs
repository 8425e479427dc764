/*
 * Serializable data records: a skill tied to a class level, and restrictions by allowed classes,
 * required skills and a minimum level.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class ClassSkill
{
	public int Level;
	public Skill Skill;
}

[Serializable]
public class ClassRescrictions
{
	public List<CharacterClass> AllowedClasses;
	public List<Skill> RequiredSkills;
	public int MinLevel;
}

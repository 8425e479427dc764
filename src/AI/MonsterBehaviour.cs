/*
 * Defines a weighted monster action: a skill plus the conditions that must hold before it is used.
 * ConditionsSatisfied wraps the acting creature in a one-element list, so Self conditions use the
 * same group evaluation as the others. It ANDs all the conditions and also rejects a buff skill
 * that would have no valid target. SelectTarget picks targets from the skill's targeting mode, or
 * from the creature's basic attack when Skill is null. It then drops creatures that are not alive
 * and, for buffs, creatures that already carry that buff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class MonsterBehaviour : ScriptableObject
{
    public float Weight = 1.0f;
    public List<BehaviourCondition> Conditions;
    public Skill Skill;

    public bool ConditionsSatisfied(Creature self, List<Creature> allies, List<Creature> enemies)
    {
        List<Creature> selfList = new List<Creature>();
        selfList.Add(self);

        // Every condition is evaluated and logged even after one has failed; an empty Conditions
        // list counts as satisfied.
        bool satisfied = true;
        foreach (BehaviourCondition cnd in Conditions)
        {
            var result = cnd.Satisfied(selfList, allies, enemies);
            Debug.Log("Condition " + cnd.ToString() + " " + (result ? "Satisfied" : "Not Satisfied"));
            satisfied = satisfied && result;
        }

        // A buff skill is only usable if SelectTarget leaves at least one living creature without
        // the buff.
        if (null != Skill && Skill is BuffSkill)
        {
            var targets = SelectTarget(self, allies, enemies);
            if (targets.Count == 0)
            {
                satisfied = false;
            }
        }

        return satisfied;
    }

    public List<Creature> SelectTarget(Creature self, List<Creature> allies, List<Creature> enemies)
    {
        SkillTargetingMode targeting;
        if (Skill != null)
            targeting = Skill.Targeting;
        else
            targeting = self.AttackSkill.Targeting;

        List<Creature> targets = new List<Creature>();
        // The exact Self, All and Enemy modes are matched first; other values are read as flags,
        // with the Friend bit choosing allies and the All bit choosing the whole side.
        if (targeting == SkillTargetingMode.Self)
        {
            targets.Add(self);
        }
        else if (targeting == SkillTargetingMode.All)
        {
            targets.AddRange(allies);
            targets.AddRange(enemies);
        }
        else if (targeting == SkillTargetingMode.Enemy)
        {
            var enemy = BattleManager.SelectDefaultTarget(self, enemies);
            targets.Add(enemy);
        }
        else if ((targeting & SkillTargetingMode.Friend) == SkillTargetingMode.Friend)
        {
            if ((targeting & SkillTargetingMode.All) == SkillTargetingMode.All)
            {
                targets.AddRange(allies);
            }
            else
            {
                // Adds a single living ally, chosen by FromArray.
                targets.Add(allies.Where(c => c.Status == CreatureStatus.Alive).FromArray());
            }
        }
        else
        {
            if ((targeting & SkillTargetingMode.All) == SkillTargetingMode.All)
            {
                targets.AddRange(enemies);
            }
            else
            {
                targets.Add(enemies.Where(c => c.Status == CreatureStatus.Alive).FromArray());
            }
        }

        // This final filter also removes a dead target returned by SelectDefaultTarget.
        targets.RemoveAll(t => t.Status != CreatureStatus.Alive);
        if (Skill is BuffSkill)
            targets.RemoveAll(t => t.HasBuff(Skill));

        return targets;
    }
}

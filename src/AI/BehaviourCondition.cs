/*
 * Decides whether a monster behaviour's condition holds. It picks a group of creatures (self,
 * allies or enemies) from Who and tests each one against the requirement in What. Health and magic
 * requirements compare the creature's current percentage against a fixed threshold. Battle stage
 * requirements compare against BattleManager's current stage, and Dead checks the creature's
 * status. A plain group needs at least one matching member, while the All variants need every
 * member to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class BehaviourCondition
{
    public BehaviourConditionTargets Who;
    public BehaviourConditionRequirement What;

    public BehaviourCondition() { }

    /// <summary>
    /// Integer division truncates, so 37 of 50 HP gives 3700 / 50 = 74.
    /// </summary>
    private int HpPercent(Creature c) { return 100 * c.Stats.HP / c.Stats.MaxHP; }
    /// <summary>
    /// A creature with no magic pool counts as 0%, so it meets every magic requirement, since each
    /// magic threshold is at least 10.
    /// </summary>
    private int MpPercent(Creature c) { return c.Stats.MaxMP == 0 ? 0 : 100 * c.Stats.MP / c.Stats.MaxMP; }
    private int ConditionPercent(BehaviourConditionRequirement cnd)
    {
        switch (cnd)
        {
            case BehaviourConditionRequirement.HealthFull: case BehaviourConditionRequirement.MagicFull: return 100;
            case BehaviourConditionRequirement.HealthThreeQuarters: return 75;
            case BehaviourConditionRequirement.HealthHalf: case BehaviourConditionRequirement.MagicHalf:  return 50;
            case BehaviourConditionRequirement.HealthQuarter: case BehaviourConditionRequirement.MagicQuarter: return 25;
            case BehaviourConditionRequirement.HealthLow: case BehaviourConditionRequirement.MagicLow: return 10;
            // Requirements without a percentage threshold map to 0.
            default: return 0;
        }
    }
    
    private bool Satisfied(Creature c)
    {
        switch (What)
        {
            case BehaviourConditionRequirement.Always:
                return true;
            case BehaviourConditionRequirement.HealthFull:
            case BehaviourConditionRequirement.HealthThreeQuarters:
            case BehaviourConditionRequirement.HealthHalf:
            case BehaviourConditionRequirement.HealthQuarter:
            case BehaviourConditionRequirement.HealthLow:
            {
                int hpp = HpPercent(c);
                int needed = ConditionPercent(What);
                // The test is "at or below" the threshold: 74% HP meets HealthThreeQuarters (75)
                // but not HealthHalf (50).
                return hpp <= needed;
            }
            case BehaviourConditionRequirement.MagicFull:
            case BehaviourConditionRequirement.MagicHalf:
            case BehaviourConditionRequirement.MagicQuarter:
            case BehaviourConditionRequirement.MagicLow:
            {
                int mpp = MpPercent(c);
                int needed = ConditionPercent(What);
                return mpp <= needed;
            }
            case BehaviourConditionRequirement.BattleStage0:
            case BehaviourConditionRequirement.BattleStage1:
            case BehaviourConditionRequirement.BattleStage2:
            case BehaviourConditionRequirement.BattleStage3:
            {
                int battle_stage = BattleManager.Instance.Stage;
                // Assumes BattleStage0 to BattleStage3 are consecutive enum values, so
                // BattleStage2 gives needed = 2.
                int needed = (int)What - (int)BehaviourConditionRequirement.BattleStage0;
                return battle_stage == needed;
            }
            case BehaviourConditionRequirement.Dead:
                // Any status other than Alive counts as dead.
                return c.Status != CreatureStatus.Alive;
            default:
                // Unknown requirements log a warning and then fall through to false.
                Debug.LogWarning("Unknown condition " + What);
                break;
        }

        return false;
    }

    public bool Satisfied(List<Creature> self, List<Creature> allies, List<Creature> enemies)
    {
        List<Creature> targets;
        bool requires_all = false;
        switch (Who)
        {

            case BehaviourConditionTargets.Self:
            // Unrecognised target kinds share the Self branch and use the self list.
            default:
                targets = self;
                break;
            case BehaviourConditionTargets.Ally:
                targets = allies;
                break;
            case BehaviourConditionTargets.AllAllies:
                requires_all = true;
                targets = allies;
                break;
            case BehaviourConditionTargets.Enemy:
                targets = enemies;
                break;
            case BehaviourConditionTargets.AllEnemies:
                requires_all = true;
                targets = enemies;
                break;
        }

        int satisfiedCount = 0;
        foreach (Creature c in targets)
        {
            if (Satisfied(c))
                ++satisfiedCount;
        }

        // With an empty list an All condition holds, because 0 == 0, while a non-All condition
        // fails.
        if (requires_all)
            return (satisfiedCount == targets.Count());

        return (satisfiedCount != 0);
    }

    /// <summary>
    /// Gives the text that MonsterBehaviour writes to the log.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Condition ({0}, {1})", Who, What);
    }
}

/*
 * On each UpdateTurn it executes the wrapped Skill on its owner alone, using the owner's level as
 * the skill level.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveUseSkill : PassiveSkill
{
    public Skill Skill;

    public override void UpdateTurn(BattleManager manager, Creature executor)
    {
        List<Creature> targets = new List<Creature>();
        targets.Add(executor);
        
        Skill.Execute(manager, executor.Level, executor, targets);
    }
}

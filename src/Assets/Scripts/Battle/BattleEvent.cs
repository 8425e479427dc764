/*
 * Defines the battle events that carry out one step of a fight when Execute is called with the
 * BattleManager. Targeted events hold their own copy of the target list. Damage and miss events
 * write results to MessageLog. Skill events turn the owning monster toward the player and start
 * its reaction before running the skill. Action events start a visual BattleAction through the
 * manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleEvent
{
    public bool NeedsUserInput;
    public int Time;
    public Creature Owner;

    protected BattleEvent(Creature who, bool userAction)
    {
        NeedsUserInput = userAction;
        // Time starts at int.MaxValue until a caller assigns a real value.
        Time = int.MaxValue;
        Owner = who;
    }

    public override string ToString()
    {
        return string.Format("[{0}]: {1}", this.GetType(), Owner);
    }

    public virtual void Execute(BattleManager manager)
    {
    }
}

public class BattleEventCommand : BattleEvent
{
    public bool Updated;

    public BattleEventCommand(Creature who, bool userAction)
        : base(who, userAction)
    {
    }

    public override void Execute(BattleManager manager)
    {
        throw new System.Exception("FUCK");
    }
}

public class BattleEventTargeted : BattleEvent
{
    public List<Creature> Targets;

    protected BattleEventTargeted(Creature owner, Creature target)
        : base(owner, false)
    {
        Targets = new List<Creature>();
        Targets.Add(target);
    }

    protected BattleEventTargeted(Creature owner, List<Creature> targets)
        : base(owner, false)
    {
        // The list is copied, so the event keeps the targets it was built with.
        Targets = new List<Creature>(targets);
    }

    public override string ToString()
    {
        var result = string.Format("[{0}]: {1}:", this.GetType().ToString(), Owner);

        foreach (var target in Targets)
        {
            result += " " + target;
        }

        return result;
    }
}

public class BattleEventDamage : BattleEventTargeted
{
    public int Damage;
    public DamageTypes DamageType;

    public BattleEventDamage(Creature owner, Creature target, int damage, DamageTypes damageType)
        : base(owner, target)
    {
        Damage = damage;
        DamageType = damageType;
    }

    public override void Execute(BattleManager manager)
    {
        foreach (var target in Targets)
        {
            // Damage returns the HP actually changed: a negative value means the target absorbed
            // the hit and healed, and zero means nothing got through.
            int damageDealt = target.Damage(Damage, DamageType);
            if (damageDealt < 0)
            {
                MessageLog.AddMessage(target.Name + " absorbs " + (-damageDealt) + " HP");
            }
            else if (damageDealt > 0)
            {
                MessageLog.AddMessage(Owner.Name + " does " + damageDealt + " damage to " + target.Name);
            }
            else
            {
                MessageLog.AddMessage(Owner.Name + " does no damage to " + target.Name);
            }
        }
    }
}

public class BattleEventMiss : BattleEventTargeted
{
    public BattleEventMiss(Creature owner, Creature target)
        : base(owner, target)
    {
    }

    public override void Execute(BattleManager manager)
    {
        foreach (var target in Targets)
        {
            MessageLog.AddMessage(Owner.Name + " misses " + target.Name);
        }
    }
}

public class BattleEventSkill : BattleEventTargeted
{
    private Skill m_skill;
    private int m_level;

    public BattleEventSkill(Creature who, List<Creature> targets, Skill skill)
        : base(who, targets)
    {
        m_skill = skill;
        // The level is taken when the event is built, so later level changes do not affect a
        // queued skill.
        m_level = who.Level;
    }

    public BattleEventSkill(Creature who, int level, List<Creature> targets, Skill skill)
        : base(who, targets)
    {
        m_skill = skill;
        m_level = level;
    }

    public override void Execute(BattleManager manager)
    {
        // The facing, animation and reaction only apply when the owner has a scene object; the
        // skill itself runs either way.
        if (null != Owner.Object)
        {
            // Look at the player!
            var playerTransform = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
            // Adding 2 mod 4 gives the direction opposite to the player's facing, for example 3
            // becomes 1, so the monster faces the player.
            var dir = (GridDirection)(((int)playerTransform.Direction + 2) % 4);
            Owner.Object.transform.parent.GetComponent<BlockMoveController>().ForceDirectionImmediate(dir);

            var animator = Owner.Object.GetComponent<SpriteAnimator>();
            if (null != animator)
            {
                animator.PlayAnimation("attack");
            }

            var controller = Owner.Object.GetComponent<MonsterController>();
            // Skill responses other than Jump and Flash produce no reaction.
            switch (m_skill.Response)
            {
            case SkillResponse.Jump:
                controller.Jump();
                break;
            case SkillResponse.Flash:
                controller.Flash(0.4f, 0.2f);
                break;
            }
        }

        m_skill.Execute(manager, m_level, Owner, Targets);
    }
}

public class BattleEventAction : BattleEvent
{
    private Transform m_action;

    public BattleEventAction(Creature who, Transform action)
        : base(who, false)
    {
        m_action = action;
    }

    public override void Execute(BattleManager manager)
    {
        // The stored transform is only a template; each execution hands a fresh clone to the
        // manager.
        var clone = Object.Instantiate(m_action) as Transform;
        manager.AddAction(clone.gameObject);
        MessageLog.ClearMessages();
    }
}

public class BattleEventMessage : BattleEvent
{
    private string Message;
    private Color MessageColor;
    public BattleEventMessage(Creature who, string message, Color color)
        : base(who, false)
    {
        Message = message;
        MessageColor = color;
    }

    public override void Execute(BattleManager manager)
    {
        MessageLog.AddMessage(Message, MessageColor);
    }
}

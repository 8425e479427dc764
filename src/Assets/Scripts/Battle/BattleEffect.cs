/// <summary>
/// Plain data records of battle outcomes (damage with its type, level up, and being attacked with
/// the attacker and whether it hit), with no behaviour of their own.
/// </summary>
public class BattleEffect
{
    public BattleEffect()
    {
    }
}

public class BattleEffectDamage : BattleEffect
{
    public int Damage;
    public DamageTypes DamageType;

    public BattleEffectDamage(int damage, DamageTypes type)
    {
        Damage = damage;
        DamageType = type;
    }
}

public class BattleEffectLevelUp : BattleEffect
{
    public BattleEffectLevelUp()
    {
    }
}

public class BattleEffectAttacked : BattleEffect
{
    public Creature Attacker;
    public bool Hit;

    public BattleEffectAttacked()
    {
    }
}

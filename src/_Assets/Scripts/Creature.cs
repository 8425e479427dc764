/*
 * Models a combatant whose effective numbers are rebuilt in layers. UpdateStats starts from the
 * Base blocks, adds each equipped item, folds in every passive skill, adds the Mod blocks, clamps,
 * and then derives extra stats from the resulting attributes, writing into Stats, Attributes and
 * Resistances. Damage reads those derived resistances and HP, queues a BattleEffect and reports
 * deaths to Game. UpdateTurn ticks buffs and passive skills once per battle turn. XmlInclude lets
 * the serializer round-trip Monster and Character through this base type, while XmlIgnore keeps
 * runtime links such as the class object, scene object, party and buffs out of saves; ClassName
 * restores Class by name.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

[XmlInclude(typeof(Monster))]
[XmlInclude(typeof(Character))]
public class Creature 
{
    public bool Active { get; set; }
    public string	Name;
    [XmlIgnore] public CharacterClass Class;
    public int	Level;
    public long	XP;

    // Stat blocks
    public CreatureState	    BaseStats;
    public CreatureAttributes   BaseAttributes;
    public CreatureResistances  BaseResistances;

    /// <summary>
    /// Mod blocks are flat additions applied after equipment and passive skills but before
    /// clamping, so a mod that pushes a value below its floor is raised back to that floor.
    /// </summary>
    public CreatureState	    ModStats;
    public CreatureAttributes	ModAttributes;
    public CreatureResistances	ModResistances;

    /// <summary>
    /// Overwritten by UpdateStats, so direct edits are lost on the next recalculation; only HP and
    /// MP carry over, capped to the new maxima.
    /// </summary>
    public CreatureState	    Stats;					// derived
    public CreatureAttributes	Attributes;				// derived
    public CreatureResistances	Resistances;			// derived

    /// <summary>
    /// Must be non-null before UpdateStats, because the equipment passes call GetItem on it without
    /// a check.
    /// </summary>
    public EquipmentSet		Equipment;

    private BattleRow m_battleRow;
    private BattlePosition m_battlePos;
    /// <summary>
    /// Only the protected constructor creates this; after the parameterless constructor it stays
    /// null until deserialization assigns it.
    /// </summary>
    public SkillList SkillList;
    
    [XmlIgnore] public GameObject Object { get; set; }

    /// <summary>
    /// Keyed by skill: AddBuff merges a repeat buff of the same skill into the existing entry
    /// instead of adding a second one.
    /// </summary>
    [XmlIgnore] public List<Buff> Buffs = new List<Buff>();

    /// <summary>
    /// Damage appends a BattleEffectDamage here on every hit; nothing in this class removes
    /// entries.
    /// </summary>
    [XmlIgnore] public List<BattleEffect> Effects { get; private set; }

	// -----------------------------------------------------------------------
    public Creature()
    {
        // Only Effects is created here; the stat blocks, SkillList and Class stay null, so
        // UpdateStats and Damage can run only after they are assigned.
        Effects = new List<BattleEffect>();
    }


	// -----------------------------------------------------------------------
    protected Creature(CharacterClass classType )
    {
        // Subclasses pass their class in; the base, modifier and derived blocks all start as fresh
        // default objects.
        Class = classType;

        Effects = new List<BattleEffect>();
        

        SkillList = new SkillList();

        BaseStats = new CreatureState();
        BaseResistances = new CreatureResistances();
        BaseAttributes = new CreatureAttributes();

        Stats = new CreatureState();
        Resistances = new CreatureResistances();
        Attributes = new CreatureAttributes();

        ModStats = new CreatureState();
        ModResistances = new CreatureResistances();
        ModAttributes = new CreatureAttributes();
		
    }


	// -----------------------------------------------------------------------
    public override string ToString( )
    {
	    return string.Format( "[Creature: Name={0}]", Name );
    }


	// -----------------------------------------------------------------------
    [XmlIgnore]
    public Party Party { get; set; }

    public string ClassName
    {
        // Throws if Class is null, for example after the setter found no class with the given
        // name.
        get { return Class.Name;  }
        set
        {
            // Linear search of ClassManager's list by exact name; the first match wins on
            // duplicates, and an unknown name leaves Class null instead of throwing.
            Class = ClassManager.Instance.Classes.Find(delegate(CharacterClass c) { return c.Name == value; } );

        }
    }
    public long NextLevelXP
    {
        get
        {
            // Quadratic curve: level 3 needs 900 XP and level 10 needs 10,000, while level 0
            // yields 0.
            return (Level * Level) * 100;
        }
    }

    [XmlIgnore]
    public BattleRow BattleRow { get { return m_battleRow; } set { m_battleRow = value; } }
    [XmlIgnore]
    public BattlePosition BattlePosition { get { return m_battlePos; } set { m_battlePos = value; } }

    /// <summary>
    /// Comes from the character class rather than from SkillList.
    /// </summary>
    [XmlIgnore]
    public Skill AttackSkill { get { return Class.BaseAttack; } }

    /// <summary>
    /// Returns SkillList's list object itself, so TeachSkill's Add changes the creature's skills
    /// directly.
    /// </summary>
    [XmlIgnore]
    public List<Skill> Skills { get { return SkillList.Skills; } }

    // -----------------------------------------------------------------------
    public int Damage(int damage, DamageTypes damageType)
    {
        // Resistance is a percentage. Damage 50 against resist 20 gives 50*80/100 = 40, resist 100
        // gives 0, and resist above 100 makes modDamage negative. Integer division truncates, so 7
        // against 50 gives 3.
        int resist = Resistances.GetResistance(damageType);
        int modDamage = damage * (100 - resist) / 100;

        // Old HP is kept so the reported amount is what actually left HP. The Min with MaxHP caps
        // a negative (healing) hit at full health: HP 95/100 hit for -20 ends at 100 and reports
        // -5.
        int old = Stats.HP;

        // damage the health
        Stats.HP = Mathf.Min(Stats.HP - modDamage, Stats.MaxHP);

        modDamage = old - Stats.HP;

	    Debug.Log( string.Format( "Damaged {0} - {1}/{2} - {3}", modDamage, Stats.HP, Stats.MaxHP, Status ));

        // The effect records the amount after resistance and after the MaxHP cap.
        Effects.Add(new BattleEffectDamage(modDamage, damageType));

        // Any hit that leaves HP at or below zero reports a kill, whether or not the creature was
        // alive before the hit. Monsters count as monster kills, and every other subclass counts
        // as a hero death.
        if (CreatureStatus.Alive != Status)
        {
            if (this is Monster)
                Game.MonsterKilled();
            else
                Game.HeroKilled();
        }

        return modDamage;
    }

    public int GetAttackTime()
    {
        // Speed 50 gives floor(sqrt(100)) = 10 bonus and a base time of 90; the Max keeps the base
        // time at least 1 for very high speed.
        int speedBonus = Mathf.FloorToInt(Mathf.Sqrt(Attributes.Speed * 2));
        int base_time = Mathf.Max(1, 100 - speedBonus);

        // A random roll is added to the base time, and the result is then floored at a second
        // random roll, so the minimum also varies per call.
        int attackTime = base_time + RandomEx.RollDie(2 + 2, 10);

        int minTime = RandomEx.RollDie(2, 6);

        attackTime = Mathf.Max(minTime, attackTime);

        return attackTime;
    }

    // -----------------------------------------------------------------------
    public CreatureStatus Status
    {
        get 
        {
            // Thresholds are checked from the lowest HP up: below -10000 is Destroyed, anything
            // else at or below 0 is Dead, and only positive HP is Alive.
            if( Stats.HP < -10000 )
                return CreatureStatus.Destroyed;
            if (Stats.HP < -100)
                return CreatureStatus.Dead;
            else if (Stats.HP <= 0)
                return CreatureStatus.Dead;

            return CreatureStatus.Alive;
        }
    }

	// -----------------------------------------------------------------------
    public void UpdateStats( )
    {
        // HP and MP are snapshotted before Stats is rebuilt; when Stats is still null, the base
        // values are used instead.
        CreatureState oldStats = BaseStats.Clone();
        if (this.Stats != null)
            oldStats = this.Stats.Clone();

        // Order matters: equipment first, then passive skills, so each skill sees gear-adjusted
        // values, then flat mods, then clamping.
        Stats = ApplyEquipmentToStats(BaseStats, Equipment);
        Stats = ApplySkillsToStats(Stats);
        Stats = Stats + ModStats;
        Stats = ClampStats(Stats);

        Attributes = ApplyEquipmentToAttributes(BaseAttributes, Equipment);
        Attributes = ApplySkillsToAttributes(Attributes);
        Attributes = Attributes + ModAttributes;
        Attributes = ClampAttributes(Attributes);

        Resistances = ApplyEquipmentToResistances(BaseResistances, Equipment);
        Resistances = ApplySkillsToResistances(Resistances);
        // Resistances get no clamp, so they may go negative or exceed 100, which Damage turns into
        // extra damage or healing.
        Resistances = Resistances + ModResistances;

        

        // Attribute bonuses are added after ClampStats and are not clamped again; with attributes
        // already at least 1, these additions are never negative.
        Stats = ApplyAttributesToStats(Stats, Attributes);

        // preserve health after stats update
        Stats.HP = Mathf.Min(oldStats.HP, Stats.MaxHP);
        // Current HP and MP carry over but are cut to any lowered maximum, and a raised maximum
        // does not refill them: 80/100 with a new max of 120 stays at 80.
        Stats.MP = Mathf.Min(oldStats.MP, Stats.MaxMP);
    }

    /// <summary>
    /// Works on a clone, so the input is left unchanged; HP and MP themselves are not clamped, only
    /// their maxima.
    /// </summary>
    public static CreatureState ClampStats(CreatureState baseState)
    {
        CreatureState stat = baseState.Clone();
        stat.Attack = Mathf.Max(1, stat.Attack);
        stat.Defense = Mathf.Max(1, stat.Defense);
        stat.Dodge = Mathf.Max(0, stat.Dodge);
        stat.Critical = Mathf.Max(0, stat.Critical);
        stat.MaxHP = Mathf.Max(1, stat.MaxHP);
        stat.MaxMP = Mathf.Max(0, stat.MaxMP);
        return stat;
    }

    public static CreatureAttributes ClampAttributes(CreatureAttributes baseAttributes)
    {
        // Every attribute index from 0 up to Attribute.Count is raised to at least 1, stepping
        // through the enum as consecutive integers.
        CreatureAttributes attr = baseAttributes.Clone();
        // ranges
        for (int i = 0; i < (int)Attribute.Count; ++i )
        {
            int val = attr.GetAttribute((Attribute)i );
            val = Mathf.Max(1, val);
            attr.SetAttribute((Attribute)i, val);
        }
        return attr;
    }

    // -----------------------------------------------------------------------
    public static CreatureAttributes ApplyEquipmentToAttributes(CreatureAttributes baseAttributes, EquipmentSet equipment)
    {
        // Clones the base, then adds each item's bonus attribute by attribute over every slot
        // index; empty slots are skipped.
        CreatureAttributes results = baseAttributes.Clone();
        for (int i = 0; i < (int)EquipmentSlots.Count; ++i)
        {
            EquippableItem item = equipment.GetItem((EquipmentSlots)i);
            if (null != item)
            {
                for (int j = 0; j < (int)Attribute.Count; ++j)
                {
                    results.SetAttribute((Attribute)j, item.Attributes.GetAttribute((Attribute)j) + results.GetAttribute((Attribute)j));
                }

            }
        }

        return results;
    }
    // -----------------------------------------------------------------------
    public static CreatureResistances ApplyEquipmentToResistances(CreatureResistances baseResistances, EquipmentSet equipment)
    {
        // Same pattern per damage type, so two items with 10 fire resistance each add 20.
        CreatureResistances results = baseResistances.Clone();
        for (int i = 0; i < (int)EquipmentSlots.Count; ++i)
        {
            EquippableItem item = equipment.GetItem((EquipmentSlots)i);
            if (null != item)
            {
                for (int j = 0; j < (int)DamageTypes.Count; ++j)
                {
                    results.SetResistance((DamageTypes)j, item.Resistances.GetResistance((DamageTypes)j) + results.GetResistance((DamageTypes)j));
                }

            }
        }

        return results;
    }

    // -----------------------------------------------------------------------
    public static CreatureState ApplyEquipmentToStats(CreatureState baseState, EquipmentSet equipment)
    {
        // Only the maxima change; current HP and MP are left alone.
        CreatureState results = baseState.Clone();
        for (int i = 0; i < (int)EquipmentSlots.Count; ++i)
        {
            EquippableItem item = equipment.GetItem((EquipmentSlots)i);
            if (null != item)
            {
                results.Attack += item.State.Attack;
                results.Defense += item.State.Defense;
                results.Dodge += item.State.Dodge;
                results.Critical += item.State.Critical;
                results.MaxHP += item.State.MaxHP;
                results.MaxMP += item.State.MaxMP;
            }
        }

        return results;
    }
    public static CreatureState ApplyAttributesToStats(CreatureState baseState, CreatureAttributes attr)
    {
        // Unlike the equipment passes, no clone is taken here. Integer division truncates each
        // bonus: Endurance 10 gives 7 MaxHP, Strength 12 gives 4 Attack, and Speed 5 plus Agility
        // 11 gives floor(sqrt(16)) = 4 Dodge.
        CreatureState results = baseState;
        results.MaxHP += attr.Endurance * 3 / 4;
        results.MaxMP += attr.Will * 2 / 3;
        results.Attack += attr.Strength * 2 / 5;
        results.Defense += attr.Agility * 2 / 3;
        results.Dodge += Mathf.FloorToInt(Mathf.Sqrt(attr.Speed + attr.Agility));
        return results;
    }

    // -----------------------------------------------------------------------
    public CreatureState ApplySkillsToStats(CreatureState baseState)
    {
        // Passive skills are applied in list order, each receiving the previous result; other
        // skill kinds are ignored.
        CreatureState results = baseState;
        foreach (Skill skill in this.Skills)
        {
            if (skill is PassiveSkill)
            {
                PassiveSkill passive = skill as PassiveSkill;
                results = passive.ApplyToStats(results);
            }
        }
        return results;
    }
    public CreatureAttributes ApplySkillsToAttributes(CreatureAttributes baseAttr)
    {
        CreatureAttributes results = baseAttr;
        foreach (Skill skill in this.Skills)
        {
            if (skill is PassiveSkill)
            {
                PassiveSkill passive = skill as PassiveSkill;
                results = passive.ApplyToAttributes(results);
            }
        }
        return results;
    }
    public CreatureResistances ApplySkillsToResistances( CreatureResistances baseResist)
    {
        CreatureResistances results = baseResist;
        foreach (Skill skill in this.Skills)
        {
            if (skill is PassiveSkill)
            {
                PassiveSkill passive = skill as PassiveSkill;
                results = passive.ApplyToResistances(results);
            }
        }
        return results;
    }

    // -----------------------------------------------------------------------
    public void Heal()
    {
        // Fills HP and MP to the current maxima, so it should follow UpdateStats if equipment or
        // skills changed.
        Stats.HP = Stats.MaxHP;
        Stats.MP = Stats.MaxMP;
    }

    // -----------------------------------------------------------------------
    public void AddBuff(Buff buff)
    {
        // Buffs match on their Skill value. A repeat extends the existing buff's Duration instead
        // of stacking, and OnApply fires only for a newly added buff.
        Buff existing = Buffs.Find(delegate(Buff b) { return b.Skill == buff.Skill; } );
        if (null != existing)
        {
            existing.Duration += buff.Duration;
        }
        else
        {
            Buffs.Add(buff);
            buff.OnApply(buff, this);
        }
    }

    // -----------------------------------------------------------------------
    public bool HasBuff(Skill buffSkill)
    {
        // Looks up by the skill's Name and returns true if any buff carries it.
        Buff b = Buffs.Find(delegate(Buff b2) { return b2.Skill == buffSkill.Name; } );
        if (null == b)
            return false;

        return true;
    }

    // -----------------------------------------------------------------------
    public bool CanTeachSkill( Skill skill )
    {
        // Uses List.Contains on the current skills, so a skill already present cannot be taught
        // again.
        return false == Skills.Contains(skill); 
    }

    // -----------------------------------------------------------------------
    public void TeachSkill(Skill skill, bool broadcast)
    {
        // A skill that is already known is ignored without a message. Otherwise it is added and
        // UpdateStats runs at once, so a passive skill's bonuses take effect while HP and MP are
        // preserved.
        if (CanTeachSkill(skill))
        {
            if( broadcast )
                MessageLog.AddMessage(Name + " learned " + skill.Name);
            Skills.Add(skill);
			UpdateStats();
        }
    }

    // -----------------------------------------------------------------------
    public void UpdateTurn(BattleManager manager)
    {
        // A living creature ticks every buff, drops those reporting inactive, then lets its
        // passive skills act. A creature that is not Alive instead fires each buff's OnEnd and
        // loses all its buffs.
        if( CreatureStatus.Alive == Status )
        {
            foreach( Buff buff in Buffs )
            {
                buff.Update(this);
            }

            // Removal happens after the loop, because removing items inside the foreach would
            // invalidate its enumerator.
            Buffs.RemoveAll(delegate(Buff b) { return b.IsActive == false; } );

            foreach (Skill skill in Skills)
            {
                if (skill is PassiveSkill)
                {
                    PassiveSkill passive = skill as PassiveSkill;
                    passive.UpdateTurn(manager, this);
                }
            }
        }
        else
        {
            foreach (Buff buff in Buffs)
            {
                // OnEnd is optional and is skipped when unset.
                if (null != buff.OnEnd)
                    buff.OnEnd(buff, this);
            }
            Buffs.Clear();
        }
        
    }
}

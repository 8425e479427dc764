/*
 * Builds a character class, a sword, heroes and a monster entirely in code with
 * ScriptableObject.CreateInstance, then checks how stats are derived: class base values plus
 * integer shares of attributes, plus level-up bonuses, equipped items and item modifiers. Every
 * expected number is computed from these hand-made values, so changing MakeClass or MakeSword
 * shifts the expectations in several tests. The shared Swords weapon class is what lets a class
 * accept the sword. One test replaces the global Game.Inventory, and another fixes the Unity
 * random seed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CharacterStatsTests
{
    /// <summary>
    /// A class accepts the sword only when it is built with this instance in its weapons list, as
    /// MakeClass("Fighter", Swords) is. MakeClass("Mage") gets an empty list, so the sword is
    /// refused.
    /// </summary>
    static readonly WeaponClass Swords = ScriptableObject.CreateInstance<WeaponClass>();

    static CharacterClass MakeClass(string name, params WeaponClass[] weapons)
    {
        var cc = ScriptableObject.CreateInstance<CharacterClass>();
        cc.name = name;
        // These base numbers (20 HP, 5 MP, attack 3, defense 2) and the level bonus (4, 1, 1, 1)
        // are the constants in the tests' formulas. The empty lists let callers Add starting
        // equipment afterwards.
        cc.BaseState = new CreatureState { MaxHP = 20, MaxMP = 5, Attack = 3, Defense = 2 };
        cc.LevelUpBonus = new CreatureState { MaxHP = 4, MaxMP = 1, Attack = 1, Defense = 1 };
        cc.BaseResistances = new CreatureResistances();
        cc.PrimaryAttribute = global::Attribute.Strength;
        cc.SecondaryAttribute = global::Attribute.Endurance;
        cc.AllowedWeapons = new List<WeaponClass>(weapons);
        cc.AllowedArmor = new List<ArmorClass>();
        cc.ClassSkills = new List<ClassSkill>();
        cc.StartingEquipment = new List<EquippableItem>();
        return cc;
    }

    static Weapon MakeSword()
    {
        var sword = ScriptableObject.CreateInstance<Weapon>();
        sword.name = "Sword";
        sword.WeaponClass = Swords;
        sword.Location = EquipmentType.Weapon;
        // The sword's bonuses show up as the +4 attack, the 26 (20 + 6) MaxHP, the Strength + 2
        // and the Fire 10 that the equipment test expects.
        sword.State = new CreatureState { Attack = 4, MaxHP = 6 };
        sword.Attributes = new CreatureAttributes { Strength = 2 };
        sword.Resistances = new CreatureResistances { Fire = 10 };
        return sword;
    }

    static Character MakeHero(CharacterClass cc)
    {
        return Character.CreatePlayer(cc, 0, null, new PortraitSettings { Race = "Human", Gender = "Male", Parts = new List<PortraitPart>() });
    }

    [Fact]
    public void NewCharacterStatsComeFromClassAndAttributes()
    {
        var hero = MakeHero(MakeClass("Fighter"));
        var a = hero.Attributes;

        Assert.False(string.IsNullOrEmpty(hero.Name));
        Assert.InRange(a.Strength, 3, 18);
        Assert.InRange(a.Will, 3, 18);
        Assert.Equal(hero.BaseAttributes.Endurance, a.Endurance);
        // Division is on integers. With Endurance 12, 12 * 3 / 4 = 9 gives 29; Endurance 13 gives
        // 39 / 4 = 9 as well.
        Assert.Equal(20 + a.Endurance * 3 / 4, hero.Stats.MaxHP);
        Assert.Equal(5 + a.Will * 2 / 3, hero.Stats.MaxMP);
        Assert.Equal(3 + a.Strength * 2 / 5, hero.Stats.Attack);
        Assert.Equal(2 + a.Agility * 2 / 3, hero.Stats.Defense);
        // Speed 10 and Agility 6 give sqrt(16) = 4.
        Assert.Equal(Mathf.FloorToInt(Mathf.Sqrt(a.Speed + a.Agility)), hero.Stats.Dodge);
        Assert.Equal(hero.Stats.MaxHP, hero.Stats.HP);
    }

    // Each attribute is three six-sided dice: 3 to 18.
    [Fact]
    public void NewAttributesRollThreeDiceOfSix()
    {
        // The fixed seed makes the 300 rolls (50 heroes, attributes numbered 0 to 5) repeat from
        // run to run. On three dice a roll of 16 to 18 has odds 10/216, so 300 rolls with none of
        // them above 15 would be about one chance in a million.
        UnityEngine.Random.seed = 1;
        var cc = MakeClass("Fighter");
        int[] rolls = Enumerable.Range(0, 50).SelectMany(i =>
        {
            var hero = MakeHero(cc);
            return Enumerable.Range(0, 6).Select(j => hero.BaseAttributes.GetAttribute((global::Attribute)j));
        }).ToArray();

        Assert.All(rolls, r => Assert.InRange(r, 3, 18));
        Assert.Contains(rolls, r => r > 15);
    }

    [Fact]
    public void LevelUpAddsClassBonusAndChosenAttributes()
    {
        var hero = MakeHero(MakeClass("Fighter"));
        int strength = hero.BaseAttributes.Strength;

        // Chosen points go onto the base attributes, and the level goes from 0 to 1.
        hero.LevelUp(new CreatureAttributes { Strength = 5 });

        Assert.Equal(1, hero.Level);
        Assert.Equal(strength + 5, hero.Attributes.Strength);
        // Attack is 3 base + 1 level bonus + the new strength's share. With strength 10: 15 * 2 /
        // 5 = 6, for 10 in total.
        Assert.Equal(3 + 1 + (strength + 5) * 2 / 5, hero.Stats.Attack);
        // 24 is 20 base plus the 4 from the level bonus, and HP is refilled to the new maximum.
        Assert.Equal(24 + hero.Attributes.Endurance * 3 / 4, hero.Stats.MaxHP);
        Assert.Equal(hero.Stats.MaxHP, hero.Stats.HP);
    }

    [Fact]
    public void AllowedEquipmentAddsItsStatsAttributesAndResistances()
    {
        var cc = MakeClass("Fighter", Swords);
        var sword = MakeSword();
        cc.StartingEquipment.Add(sword);
        var hero = MakeHero(cc);
        int strength = hero.BaseAttributes.Strength;

        // The hero wears a copy of the class's starting item, not the template itself (NotSame
        // below).
        hero.SetStartingEquipment();

        Assert.NotNull(hero.Equipment.MainHand);
        Assert.NotSame(sword, hero.Equipment.MainHand);
        Assert.Equal(strength + 2, hero.Attributes.Strength);
        Assert.Equal(3 + 4 + (strength + 2) * 2 / 5, hero.Stats.Attack);
        Assert.Equal(26 + hero.Attributes.Endurance * 3 / 4, hero.Stats.MaxHP);
        Assert.Equal(hero.Stats.MaxHP, hero.Stats.HP);
        Assert.Equal(10, hero.Resistances.Fire);
    }

    [Fact]
    public void EquipmentTheClassCannotUseIsRefusedOrDroppedOnClassSwitch()
    {
        var mage = MakeClass("Mage");
        mage.StartingEquipment.Add(MakeSword());
        var refused = MakeHero(mage);
        refused.SetStartingEquipment();
        Assert.Null(refused.Equipment.MainHand);
        Assert.Equal(3 + refused.Attributes.Strength * 2 / 5, refused.Stats.Attack);

        var fighter = MakeClass("Fighter", Swords);
        fighter.StartingEquipment.Add(MakeSword());
        var hero = MakeHero(fighter);
        hero.SetStartingEquipment();
        var sword = hero.Equipment.MainHand;
        // Game.Inventory is global state, so a fresh one guarantees the dropped sword is the one
        // found afterwards. It also stays in place for any later test.
        Game.Inventory = new PartyInventory();

        // Mage allows no weapon class, so the switch moves the sword to the inventory. Strength,
        // attack and fire resistance then fall back to the class and base values.
        mage.SwitchClass(hero);

        Assert.Same(mage, hero.Class);
        Assert.Null(hero.Equipment.MainHand);
        Assert.Contains(sword, Game.Inventory.Items);
        Assert.Equal(hero.BaseAttributes.Strength, hero.Attributes.Strength);
        Assert.Equal(3 + hero.Attributes.Strength * 2 / 5, hero.Stats.Attack);
        Assert.Equal(0, hero.Resistances.Fire);
    }

    [Fact]
    public void ModifiersRenameTheItemAndAddTheirBonuses()
    {
        var flaming = ScriptableObject.CreateInstance<WeaponModifier>();
        flaming.name = "Flaming";
        flaming.DamageType = DamageTypes.Fire;
        flaming.State = new CreatureState { Attack = 2 };
        flaming.Attributes = new CreatureAttributes { Strength = 1 };
        flaming.Resistances = new CreatureResistances { Fire = 5 };
        // The modifier is applied to an instantiated copy, so the template returned by MakeSword
        // is left alone.
        var sword = ItemGenerator.Instantiate<Weapon>(MakeSword());

        sword.Modifiers.Add(flaming);
        // Apply adds its bonuses to those of the sword: attack 4 + 2 = 6, Strength 2 + 1 = 3, Fire
        // 10 + 5 = 15. The serialized form is the base name followed by the modifier names after
        // "|".
        flaming.Apply(sword);

        Assert.Equal("Flaming Sword", sword.Name);
        Assert.Equal("Sword", sword.BaseName);
        Assert.Equal(6, sword.State.Attack);
        Assert.Equal(3, sword.Attributes.Strength);
        Assert.Equal(15, sword.Resistances.Fire);
        Assert.Equal(DamageTypes.Fire, sword.DamageType);
        Assert.Equal("Weapon:Sword|Flaming", ItemGenerator.SerializeItem(sword));
    }

    [Fact]
    public void MonsterStatsComeFromItsClassAttributes()
    {
        var rat = ScriptableObject.CreateInstance<MonsterClass>();
        rat.name = "Rat";
        rat.BaseState = new CreatureState { MaxHP = 12, Attack = 2, Defense = 1 };
        rat.BaseResistances = new CreatureResistances { Earth = 20 };
        // The same shares as for heroes give the expectations below: MaxHP 12 + 8 * 3 / 4 = 18,
        // MaxMP 0 + 3 * 2 / 3 = 2, Attack 2 + 10 * 2 / 5 = 6, Defense 1 + 6 * 2 / 3 = 5, Dodge
        // floor(sqrt(3 + 6)) = 3.
        rat.BaseAttributes = new CreatureAttributes { Strength = 10, Endurance = 8, Agility = 6, Speed = 3, Intelligence = 1, Will = 3 };

        // Without a level the monster is at level 0, so no level bonus enters these numbers.
        var monster = Monster.CreateMonster(rat);

        Assert.Equal("Rat", monster.Name);
        Assert.Same(rat, monster.MonsterClass);
        Assert.Equal(0, monster.Level);
        Assert.Equal(18, monster.Stats.MaxHP);
        Assert.Equal(18, monster.Stats.HP);
        Assert.Equal(2, monster.Stats.MaxMP);
        Assert.Equal(6, monster.Stats.Attack);
        Assert.Equal(5, monster.Stats.Defense);
        Assert.Equal(3, monster.Stats.Dodge);
        Assert.Equal(20, monster.Resistances.Earth);
        Assert.Equal(CreatureStatus.Alive, monster.Status);
    }
}

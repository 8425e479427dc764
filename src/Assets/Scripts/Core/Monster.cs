/// <summary>
/// A creature built from a MonsterClass. CreateMonster copies the class's name, takes Clone() of
/// its base stats, resistances and attributes, then calls UpdateStats and Heal; MonsterClass casts
/// Class back to that type.
/// </summary>
public class Monster : Creature
{
	public Monster()
	{
	}

	protected Monster(MonsterClass monsterClass) : base(monsterClass)
	{
	}

	public MonsterClass MonsterClass
	{
		get { return (MonsterClass)Class; }
	}

	public static Monster CreateMonster(MonsterClass monsterClass)
	{
		Monster monster = new Monster(monsterClass);
		monster.Name = monsterClass.Name;
		monster.BaseStats = monsterClass.BaseState.Clone();
		monster.BaseResistances = monsterClass.BaseResistances.Clone();
		monster.BaseAttributes = monsterClass.BaseAttributes.Clone();
		monster.UpdateStats();
		monster.Heal();
		return monster;
	}
}

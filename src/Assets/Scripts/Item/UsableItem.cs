/// <summary>
/// Item that carries a skill and the level it is used at, defaulting to 1.
/// </summary>
public class UsableItem : Item
{
	public Skill Skill;
    public int SkillLevel = 1;
}

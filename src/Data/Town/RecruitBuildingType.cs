/// <summary>
/// Building type for recruiting: income, generation rate, base recruits, the classes on offer and
/// the initial class.
/// </summary>
public class RecruitBuildingType : BuildingType
{
	public int Income;
	public int GenerationRate;
	public int BaseRecruits;
	public CharacterClass[] Classes;
	public CharacterClass InitialClass;
}

/// <summary>
/// What a skill does in response: nothing, a flash or a jump.
/// </summary>
public enum SkillResponse
{
    None,
    Flash,
    Jump,
}

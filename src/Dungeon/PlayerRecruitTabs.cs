/// <summary>
/// Recruit screen tabs; Count has the value two, the number of tabs.
/// </summary>
public enum PlayerRecruitTabs
{
    Stats,
    Skills,
    Count
};

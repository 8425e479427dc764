/// <summary>
/// How an adventure ended: party destroyed, party exited, or completed.
/// </summary>
public enum AdventureResult
{
    PartyDestroyed,
    PartyExited,
    Completed,
}

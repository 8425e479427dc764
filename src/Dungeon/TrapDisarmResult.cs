/// <summary>
/// Outcome of a disarm attempt: failed, succeeded, or the trap cannot be disarmed.
/// </summary>
public enum TrapDisarmResult
{
    Failed,
    Success,
    CannotDisarm,
}

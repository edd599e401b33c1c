/// <summary>
/// Shared lock flag and the reason for the current lock.
/// </summary>
public static class States
{
    public static bool IsLocked { get; set; }
    public static LockReason LockReason { get; set; }
}

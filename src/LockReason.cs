/// <summary>
/// Who locked the slot, so each party lifts only its own lock.
/// </summary>
public enum LockReason
{
    ConnectionTimeout,
    AdminRequest
}

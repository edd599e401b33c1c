using System.Collections;
using UnityEngine;

/// <summary>
/// Locks or unlocks the slot; while locked the message shows over the display on the loading screen.
/// </summary>
public static class LockController
{
    public static IEnumerator LockSlot(bool locked, string message, LockReason reason)
    {
        States.IsLocked = locked;
        States.LockReason = reason;
        ShowErrorMessage.input = locked ? message : "";
        SceneController.StageLoadingScene(locked);
        Debug.Log($"[LockController] {(locked ? "Bloqueado" : "Desbloqueado")} ({reason}) {message}");
        yield return null;
    }
}

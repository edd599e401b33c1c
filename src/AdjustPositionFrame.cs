/*
 * Holds empty destroy and position hooks plus a coroutine that only waits one second.
 */
using System.Collections;
using UnityEngine;

public class AdjustPositionFrame : MonoBehaviour
{
    private void OnDestroy()
    {
        
    }

    private void AdjustPosition()
    {
    }

    private IEnumerator OnFrameAdjusted()
    {
        yield return new WaitForSeconds(1f);
    }
}

/*
 * Keeps the object still for seven seconds after it starts, tweens it over two seconds to the
 * final position, and then turns its oscillation on.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class DeportePlayerBehaviour : MonoBehaviour
{
    public RectTransform finalPosition; // Posición final a la que se moverá el objeto
    OscillationMovement oscillationScript;

    void Start()
    {
        oscillationScript = GetComponent<OscillationMovement>();

        // Disabled at start so that the oscillation does not run during the wait or the move.
        oscillationScript.enabled = false;
        StartCoroutine(MoveInitialPosition());
    }

    public IEnumerator MoveInitialPosition()
    {
        yield return new WaitForSeconds(7f);

        transform.DOMove(finalPosition.position, 2f).OnComplete(() =>
        {
            oscillationScript.enabled = true;
        });
    }
}

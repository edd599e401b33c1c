/*
 * Tweens this object toward the world position of an object tagged tagName over 27 seconds with
 * snapping, restarting the move indefinitely; an object with that tag must exist at Start.
 */
using DG.Tweening;
using UnityEngine;

public class LinearMovement : MonoBehaviour
{
    public string tagName;
    private Vector3 target;
    private Vector3 initialPosition;

    // Start is called before the first frame update
    void Start()
    {
        initialPosition = transform.position;
        target = GameObject.FindGameObjectWithTag(tagName).GetComponent<RectTransform>().position;
        transform.DOMove(target, 27, true).SetLoops(-1).OnComplete(() => 
        {
            transform.position = initialPosition;
        });
    }
}

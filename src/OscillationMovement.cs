/*
 * Moves the object back and forth forever along x or y, between its start position and a point
 * oscillationTrayectory units away, with each leg taking oscillationSeconds.
 */
using DG.Tweening;
using UnityEngine;

public class OscillationMovement : MonoBehaviour
{
    public bool leftRight;
    public float oscillationTrayectory;
    public float oscillationSeconds;
    Tween myTween;

    Vector3 finalPositionHorizontal;
    Vector3 finalPositionVertical;

    void Start()
    {
        finalPositionHorizontal = new Vector3(transform.position.x+oscillationTrayectory, transform.position.y, transform.position.z);
        finalPositionVertical = new Vector3(transform.position.x, transform.position.y+oscillationTrayectory, transform.position.z);

        if (leftRight == true)
        {
            // -1 loops with Yoyo reverse the tween endlessly. Example: a trajectory of 2 and 1 s
            // swings the object between x and x+2, one leg per second.
            myTween = transform.DOMove(finalPositionHorizontal, oscillationSeconds).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            myTween = transform.DOMove(finalPositionVertical, oscillationSeconds).SetLoops(-1, LoopType.Yoyo);
        }
    }
}

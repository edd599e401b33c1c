/*
 * Starts an endless tween that rotates the object by angle on z over speed seconds, restarting
 * each loop.
 */
using DG.Tweening;
using UnityEngine;

public class RotationMovement : MonoBehaviour
{
    [SerializeField] float speed;
    [SerializeField] float direction;
    [SerializeField] float angle;

    private void Start()
    {
        transform.DORotate(new Vector3(transform.rotation.x, transform.rotation.y, transform.rotation.z+angle), speed, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart).SetEase(Ease.Flash);
    }
}

/*
 * Moves this object along X only, toward a tagged object's position, over 30 seconds, then kills
 * its tweens and destroys itself 1.5 seconds later.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class MoveSpawnObjects : MonoBehaviour
{
    public string tagName;
    private Vector3 target;
    // Start is called before the first frame update
    void Start()
    {
        target = GameObject.FindGameObjectWithTag(tagName).GetComponent<RectTransform>().position;
        transform.DOMoveX(target.x, 30f).OnComplete(() => 
        {
            transform.DOKill();
            StartCoroutine(DestroySelf());
        });
    }

    IEnumerator DestroySelf()
    {
        yield return new WaitForSeconds(1.5f);
        Destroy(this.gameObject);
    }
}

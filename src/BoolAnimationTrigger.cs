/*
 * Pulses an Animator bool at random intervals. It sets the named parameter true, clears it one
 * second later through a coroutine, and then reschedules itself with Invoke indefinitely.
 */
using System.Collections;
using UnityEngine;

public class BoolAnimationTrigger : MonoBehaviour
{
        private int waitTime;
        public int secondsAnimateMin;
        public int secondsAnimateMax;
        private Animator animator;
        public string boolAnimName;

        // Use this for initialization
        void Start()
        {
                animator = gameObject.GetComponent<Animator>();
                WaitForChangeAnimatorBool();
        }

        public void WaitForChangeAnimatorBool()
        {
                if (OkToChange())
                {
                        animator.SetBool(boolAnimName, true);
                        StartCoroutine(WaitToResetAnimator());
                }
                // The integer Random.Range excludes its upper bound, so min 2 and max 5 gives
                // waits of 2, 3 or 4 seconds.
                waitTime = UnityEngine.Random.Range(secondsAnimateMin, secondsAnimateMax);
                Invoke("WaitForChangeAnimatorBool", waitTime);
        }

        public IEnumerator WaitToResetAnimator()
        {
                yield return new WaitForSeconds(1);
                animator.SetBool(boolAnimName, false);
        }

        public bool OkToChange()
        {
                // Draws 0 to 9, and only 7, 8 or 9 pass, which is a 30% chance per check.
                if (UnityEngine.Random.Range(0, 10) >= 7) { return true; }
                return false;
        }
}

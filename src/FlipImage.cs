/*
 * Flips an object to face its direction of travel by watching the absolute value of its x or y
 * position each frame. currentMovement holds the running extreme and ascending records whether
 * that value is rising. When the trend reverses, the object rotates 180° about y (horizontal mode)
 * or about x (vertical mode) and starts tracking the other way.
 */
using UnityEngine;

public class FlipImage : MonoBehaviour
{
    public bool leftRight;
    bool ascending = true;
    float currentMovement;

    float initialposX;
    float initialposY;
    // Start is called before the first frame update
    void Start()
    {
        initialposX = gameObject.transform.position.x;
        initialposY = gameObject.transform.position.y;

        // Seeds the tracker with the signed x value even in vertical mode, where y is then
        // compared against it.
        currentMovement = initialposX;
    }

    // Update is called once per frame
    void Update()
    {
        if (leftRight == true)
        {
            if (ascending == true)
            {
                // Example: |x| going 1, 2, 3, 2.5 raises currentMovement to 3, and the drop to 2.5
                // flips the object once.
                if (Mathf.Abs(transform.position.x) > currentMovement)
                    currentMovement = Mathf.Abs(transform.position.x);
                // A frame with no change is no turn, so a stationary object keeps its facing.
                else if (Mathf.Abs(transform.position.x) < currentMovement)
                {
                    ascending = false;
                    transform.Rotate(0f, 180f, 0f);
                }
            }
            else
            {
                // Because the absolute value is used, motion that crosses zero reads as a reversal
                // even when the direction of travel does not change.
                if (Mathf.Abs(transform.position.x) < currentMovement)
                    currentMovement = Mathf.Abs(transform.position.x);
                else if (Mathf.Abs(transform.position.x) > currentMovement)
                {
                    ascending = true;
                    transform.Rotate(0f, 180f, 0f);
                }
            }          
        }
        else
        {
            if (ascending == true)
            {
                if (Mathf.Abs(transform.position.y) > currentMovement)
                    currentMovement = Mathf.Abs(transform.position.y);
                else if (Mathf.Abs(transform.position.y) < currentMovement)
                {
                    ascending = false;
                    transform.Rotate(180f, 0f, 0f);
                }
            }
            else
            {
                if (Mathf.Abs(transform.position.y) < currentMovement)
                    currentMovement = Mathf.Abs(transform.position.y);
                else if (Mathf.Abs(transform.position.y) > currentMovement)
                {
                    ascending = true;
                    transform.Rotate(180f, 0f, 0f);
                }
            }
        }
    }
}

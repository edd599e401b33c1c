using UnityEngine;

public class CabinRotation : MonoBehaviour
{ 
    //Rotation of the parent since last frame in a queryable format
    private Quaternion lastParentRotation; 
 
    void Start()
    {
        lastParentRotation = transform.parent.localRotation;
    }

    void Update()
    {
        // Cancels the parent's rotation change since last frame, so this object keeps its
        // orientation while the parent turns.
        transform.localRotation = Quaternion.Inverse(transform.parent.localRotation) * lastParentRotation * transform.localRotation;
        lastParentRotation = transform.parent.localRotation;
    }
}

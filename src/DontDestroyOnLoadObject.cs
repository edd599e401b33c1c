using UnityEngine;

public class DontDestroyOnLoadObject : MonoBehaviour
{
    private void Awake()
    {
        // The first one loaded survives across scene loads; any later duplicate destroys its whole
        // game object.
        int numberOfObjectInstance = FindObjectsOfType<DontDestroyOnLoadObject>().Length;

        if (numberOfObjectInstance > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}

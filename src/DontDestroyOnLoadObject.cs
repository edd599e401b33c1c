using System.Linq;
using UnityEngine;

public class DontDestroyOnLoadObject : MonoBehaviour
{
    private void Awake()
    {
        // The first one loaded survives across scene loads; any later duplicate, an object of the
        // same name, destroys its whole game object.
        int numberOfObjectInstance = FindObjectsOfType<DontDestroyOnLoadObject>().Count(o => o.name == name);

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

/*
 * Every 15 to 29 seconds, with even odds, clones the elephant template under parent at parent's
 * world position and activates it.
 */
using UnityEngine;

public class SpawnElephant : MonoBehaviour
{
    public GameObject elephant;
    int waitSpawn;

    public RectTransform parent;

    // Start is called before the first frame update
    void Start()
    {
        waitSpawn = UnityEngine.Random.Range(15, 30);
        Spawn();
    }

    public void Spawn()
    {
        if(OkToSpawn())
        {
            var elephantClone = Instantiate(elephant, parent);

            elephantClone.GetComponent<RectTransform>().position = parent.position;
            elephantClone.SetActive(true);
        }

        waitSpawn = UnityEngine.Random.Range(15, 30);
        Invoke("Spawn", waitSpawn);
    }
    
    public bool OkToSpawn()
    {
        // Range(0, 10) yields 0 to 9, and 5 of those 10 values pass.
        if (UnityEngine.Random.Range(0, 10) <= 4)
        {
            return true;
        }

        return false;
    }
}

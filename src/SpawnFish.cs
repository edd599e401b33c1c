/*
 * Every 5 to 29 seconds, with even odds, clones the fish prefab at a randomly chosen spawn point
 * and then moves the clone under this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnFish : MonoBehaviour
{
    [SerializeField] private List<RectTransform> spawnPointList;
    [SerializeField] private GameObject fish;

    int waitSpawn;

    // Start is called before the first frame update
    void Start()
    {
        waitSpawn = UnityEngine.Random.Range(5, 30);
        SpawnFishes();
    }

    public void SpawnFishes()
    {
        if(OkToSpawn())
        {
            // With an empty spawnPointList this gives index 0, and the list indexer then throws.
            var spawnPointId = UnityEngine.Random.Range(0, spawnPointList.Count);
            var spawnPoint = spawnPointList[spawnPointId];

            var fishClone = Instantiate(fish, spawnPoint);

            // Instantiating under the spawn point places the fish there, and worldPositionStays
            // keeps that placement after reparenting.
            fishClone.transform.SetParent(gameObject.transform, worldPositionStays: true);
        }

        waitSpawn = UnityEngine.Random.Range(5, 30);
        Invoke("SpawnFishes", waitSpawn);
    }

    public bool OkToSpawn()
    {
        if ( UnityEngine.Random.Range(0, 10) <= 4)
        {
            return true;
        }

        return false;
    }
}

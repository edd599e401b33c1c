/*
 * Spawns amountToPool copies of the snow car prefab at this object's position as its children, one
 * every instantiateSeconds seconds.
 */
using System.Collections;
using UnityEngine;

public class SnowCarMovement : MonoBehaviour
{
    public GameObject snowCar;
    public float instantiateSeconds;
    Vector2 initialPosition;
    public int amountToPool;

    IEnumerator Start()
    {
        // Stored as a Vector2, so z is dropped and the cars spawn at z 0.
        initialPosition = new Vector3(transform.position.x, transform.position.y, 0f);

        for (int i = 0; i < amountToPool; i++)
        {
            Instantiate(snowCar, initialPosition, Quaternion.identity).transform.SetParent(transform);
            yield return new WaitForSeconds(instantiateSeconds);
        }
    }
}

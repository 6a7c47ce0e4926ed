/*
 * Instantiates prefab SpawnCount times at this object's position, each turned about the vertical
 * axis; zero or negative counts spawn nothing.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public GameObject prefab;
    public int SpawnCount;

    void Start()
    {
        for (var i = 0; i < SpawnCount; i++)
        {
            // Yaw grows 5 degrees per copy and wraps at 360, so i=73 gives 5.
            var rotation = Quaternion.Euler(Vector3.up * ((5 * i) % 360));
            Instantiate(prefab, transform.position, rotation);
        }
    }
}

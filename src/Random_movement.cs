/*
 * Moves the object 0.05 units each physics step along a random heading in its local XZ plane,
 * picked at start.
 */
using UnityEngine;

public class Random_movement : MonoBehaviour
{

    Vector3 dir;

    void Start()
    {
        dir = Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward; 
    }

    void FixedUpdate()
    {
        transform.Translate(dir/20);
    }
}

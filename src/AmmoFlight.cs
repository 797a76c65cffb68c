/*
 * Destroys its own GameObject on the first collision or trigger contact; the touched flag stops
 * any later contacts from calling Destroy again.
 */
using UnityEngine;

public class AmmoFlight : MonoBehaviour
{
    private bool touched = false;

    public void OnCollisionEnter(Collision collision)
    {
        touch(collision.transform);
    }

    public void OnTriggerEnter(Collider other)
    {
        touch(other.transform);
    }

    private void touch(Transform tr)
    {
        if (touched) return;
        touched = true;        
        Destroy(this.gameObject);
    }
}

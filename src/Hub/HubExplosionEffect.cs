/*
 * Destroys its own game object five seconds after Start, or immediately if the object is disabled
 * first, and logs which of the two paths removed it.
 */
using System.Collections;
using UnityEngine;

namespace Hub
{
    public class HubExplosionEffect : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(Destroy());
        }

        void OnDisable()
        {
            // Stops the pending timer before destroying the object right away.
            StopAllCoroutines();
            Destroy(gameObject);
            Debug.Log("aura was desttroyed via OnDisable " + gameObject.name);
        }

        IEnumerator Destroy()
        {
            yield return new WaitForSeconds(5f);

            Destroy(gameObject);
            Debug.Log("aura was desttroyed via numerator" + gameObject.name);
        }
    }
}

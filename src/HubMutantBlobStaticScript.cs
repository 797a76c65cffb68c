/*
 * Grows its object from zero to full scale over six seconds. Vector3.Lerp clamps its factor to
 * one, so at 3 s the scale is 0.5, and after 6 s it equals Vector3.one exactly, which ends the
 * loop.
 */
using System.Collections;
using UnityEngine;

public class HubMutantBlobStaticScript : MonoBehaviour {

    void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}

    public IEnumerator BlobGrowth()
    {
        transform.localScale = Vector3.zero;

        float startTime = Time.time;
        float duration = 6f;
        while (transform.localScale != Vector3.one)
        {
            float timePassed = (Time.time - startTime) / duration;
            transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, timePassed);
            yield return new WaitForEndOfFrame();
        }

    }
}

/*
 * Shadow projector that points straight down and grows its orthographic size from 0.1 by
 * deltaTime/3.5 per frame, reaching about 0.96 by the end of the rock's 3-second fall, then
 * destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class YetiFallingRockShadow : MonoBehaviour {

    private float rocksize = 0.1f;

    void Start () {
        transform.rotation = Quaternion.Euler(90f, 0, 0);
        StartCoroutine(changeScale(3f));
    }

    IEnumerator changeScale(float seconds)
    {
        float elapsedTime = 0f;
        while (elapsedTime < seconds)
        {
            GetComponent<Projector>().orthographicSize = rocksize;
            rocksize += Time.deltaTime / 3.5f;
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        Destroy(gameObject, 0f);
    }
}

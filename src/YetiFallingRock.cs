/*
 * Falling rock that spawns its shadow on Start and slides itself 100 units down over 3 seconds. On
 * landing it plays its sound at a random pitch, turns off its collider and aura, and triggers the
 * Break animation. It then sinks 5 more units over 10 seconds and is destroyed 10 seconds after
 * landing. The collider and EffectAura are therefore on only during the fall.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class YetiFallingRock : MonoBehaviour {

    public GameObject RockShadow;
    void Start () {
        GameObject GO;
        GO = Instantiate(RockShadow, transform.position, new Quaternion(0f , 0f, 0f, 0f));
        StartCoroutine(MoveOverSeconds(gameObject, transform.position + new Vector3(0f, -100f, 0f), 3f));
    }
    void OnEnable()
    {
    }

    public IEnumerator MoveOverSeconds(GameObject objectToMove, Vector3 end, float seconds)
    {
        float elapsedTime = 0f;
        Vector3 startingPos = objectToMove.transform.position;
        while (elapsedTime < seconds)
        {
            transform.position = Vector3.Lerp(startingPos, end, (elapsedTime / seconds));
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        transform.position = end;
        gameObject.GetComponent<AudioSource>().pitch = Random.Range(0.8f, 1.2f);
        gameObject.GetComponent<AudioSource>().PlayWithLog();
        gameObject.GetComponent<Collider>().enabled = false;
        gameObject.GetComponent<EffectAura>().enabled = false;
        gameObject.GetComponent<Animator>().SetTrigger("Break");
        StartCoroutine(MoveOverSeconds(gameObject, transform.position + new Vector3(0f, -5f, 0f), 10f));
        Destroy(gameObject, 10f);
    }

}

/*
 * Places an effect half a unit above its parent, or, for a parent tagged Enemy, above the
 * AIDetection found among that parent's children. SetLifeTime then waits the given seconds, runs
 * the optional callback and destroys the effect.
 */
using System.Collections;
using UnityEngine;

public class SetIEffectOverHead : MonoBehaviour
{
    private StunOverDelegate stunOver;

    // Start is called before the first frame update
    void Start()
    {
        Transform parent;
        if (transform.parent.tag == "Enemy")
        {
            var parentObject = transform.parent.gameObject;
            var component = ComponentHelper.FindComponentInGameObject<AIDetection>(parentObject, ComponentHelper.SeekPriority.ChildrenOnly);
            
            parent = component.transform;
        }
        else
        {
            parent = transform.parent;
        }
        
        Vector3 pos = parent.position;
        // The offset is applied once, in world space, at Start.
        pos.y += .5f;
        transform.position = pos;
    }

    public void SetLifeTime(float duration, StunOverDelegate _stunOver)
    {
        stunOver = _stunOver;
        StartCoroutine(LifeTime(duration));
    }

    IEnumerator LifeTime(float duration)
    {
        yield return new WaitForSeconds(duration);
        // The callback runs before the effect is destroyed.
        if (stunOver != null)
            stunOver();

        Destroy(gameObject);
    }

    public delegate void StunOverDelegate(); 
}

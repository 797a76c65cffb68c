/*
 * On use, rotates a target object toward a configured Euler angle over a set duration, running the
 * RO coroutine on JobMaker.jobMaker. With pingPong on, each finished run stores the start angle as
 * the next goal, so successive uses swing the object back and forth.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class RotateObject : UsableBehaviour {

    [SerializeField]
    GameObject target;
    [SerializeField]
    float duration;

    [SerializeField]
    Vector3 finalValue = new Vector3();
    [SerializeField]
    bool pingPong;

    public RotateObject(Quaternion avalue, float aduration)
    {
        finalValue = avalue.eulerAngles;
        duration = aduration;
    }

    public RotateObject(Vector3 value, float aduration)
    {
        finalValue = value;
        duration = aduration;
    }

    public override void Perform(KeyValueStorage.UID sender)
    {
        base.Perform(sender);

        if (target)
        {
            JobMaker.jobMaker.StartCoroutine(RO());
        }

        else
            Debug.LogWarning("GameObject with name "+gameObject.name+" don't have target");
    }

    public IEnumerator RO()
    {
        Transform targetTransform = target.transform;
        Vector3 startValue = targetTransform.rotation.eulerAngles;
        Vector3 currentRotation = startValue;

        float lerper = 0;

        if(duration != 0)
        {
            while (currentRotation != finalValue)
            {
                // Euler components are interpolated directly. Because lerper is clamped to 1, the
                // last step lands exactly on finalValue and ends the loop. With duration 2 at 60
                // fps, lerper grows by about 0.0083 per frame and finishes after about 2 s.
                currentRotation = Vector3.Lerp(startValue, finalValue, lerper);
                targetTransform.rotation = Quaternion.Euler(currentRotation);

                lerper = Mathf.Clamp01(lerper + (Time.deltaTime / duration));

                Debug.Log("Rotate");

                yield return new WaitForEndOfFrame();
            }
        }

        // A zero duration skips the loop and snaps straight to the goal.
        if(duration == 0)
        {
            targetTransform.rotation = Quaternion.Euler(finalValue);
        }

        if(pingPong)
        finalValue = startValue;
    }
}

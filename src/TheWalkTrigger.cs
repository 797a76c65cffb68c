/*
 * Records which of three named points (A, Mid, B) were reached. A coroutine clears all three flags
 * once 30 seconds pass without a new accepted point.
 */
using System.Collections;
using UnityEngine;

public class TheWalkTrigger : MonoBehaviour
{
    const float TriggerLifetime = 30f;

    bool _triggerA;
    bool _triggerMid;
    bool _triggerB;

    float _lastTriggerTime;

    void Awake()
    {
        StartCoroutine(UpdateTriggers());
    }

    /// <summary>
    /// Unknown names return early and leave both the flags and the timer untouched.
    /// </summary>
    public void SetTriggerPoint(string name)
    {
        switch (name)
        {
            case "A":
                _triggerA = true;
                break;

            case "Mid":
                _triggerMid = true;
                break;

            case "B":
                _triggerB = true;
                break;

            default:
                return;
        }

        _lastTriggerTime = Time.time;
    }

    /// <summary>
    /// Checks every frame. With A set at t=5 and Mid at t=20, all flags clear on the first frame at
    /// or after t=50.
    /// </summary>
    IEnumerator UpdateTriggers()
    {
        while (true)
        {
            yield return null;

            if (Time.time - _lastTriggerTime < TriggerLifetime)
                continue;

            if (_triggerA || (_triggerMid || _triggerB))
            {
                _triggerA = _triggerB = _triggerMid = false;
            }
        }
    }

}

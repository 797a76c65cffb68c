/*
 * Builds a stat modifier, pValue, from contributions keyed by the object that sent them. With
 * multiEffect, every sender's value is summed into pValue. Without it, only one contribution
 * counts at a time: the largest one, tracked in currentEffectObject and chosen again by ResetValue
 * whenever senders change. Turning Enable on starts the Change coroutine, which only waits in
 * delay steps while enable stays true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LifeStatsChanger : MonoBehaviour
{
    public float delay = 1.0f;
    public bool multiEffect = true;
    public BetterOrientation orientation;
    [SerializeField] Stat pAffectedParameter;
    [SerializeField] private bool enable;
    [SerializeField] private float pValue;

    private object currentEffectObject;

    private Dictionary<object, float> valueChangedObjects = new Dictionary<object, float>();

    public Stat affectedParameter
    {
        get { return pAffectedParameter; }
    }

    public bool Enable
    {
        get { return enable; }
        set
        {
            enable = value;
            if (value == true)
            {
                StartCoroutine("Change");
            }
        }
    }

    public float value
    {
        get { return pValue; }
    }

    public void SetAffectedParameter(Stat affectedParameter)
    {
        pAffectedParameter = affectedParameter;
    }

    // Use this for initialization
    void Start()
    {
        Enable = true;
    }

	public void Init(float value)
    {
		pValue = value;
	}

    /// <summary>
    /// Only waits; it does not change pValue.
    /// </summary>
    IEnumerator Change()
    {
        while (enable)
        {	
            yield return new WaitForSeconds(delay);
        }
    }

    public void AddValue(object sender, float value)
    {
        // A sender that is already present is ignored, so its stored value cannot be updated
        // without RemoveValue first.
        if (!valueChangedObjects.ContainsKey(sender))
        {
            valueChangedObjects.Add(sender, value);
            if (!multiEffect)
            {
                // Example in single mode: A adds 5, so current becomes A and pValue rises by 5. B
                // then adds 8, so the count is 2, A's 5 is taken off, and ResetValue picks B and
                // adds 8.
                if (valueChangedObjects.Count > 1)
                {
                    if (currentEffectObject != null)
                    {
                        pValue -= valueChangedObjects[currentEffectObject];
                    }

                    ResetValue();
                }
                else
                {
                    currentEffectObject = sender;

                    pValue += value;
                }
            }
            else
            {
                pValue += value;
            }
        }
    }

    public void RemoveValue(object sender)
    {
        if (valueChangedObjects.ContainsKey(sender))
        {
            // In multi mode AddValue never sets currentEffectObject, so removals there take the
            // else branch.
            if (sender.Equals(currentEffectObject))
            {
                pValue -= valueChangedObjects[sender];
                valueChangedObjects.Remove(sender);
                ResetValue();
            }
            else
            {
                // In single mode a sender that is not current was never added to pValue, so
                // nothing is subtracted.
                if (multiEffect)
                {
                    pValue -= valueChangedObjects[sender];
                }
                valueChangedObjects.Remove(sender);
            }
        }

    }

    /// <summary>
    /// Adds the largest value and makes its sender current; callers must subtract the old current
    /// value first. Strict &gt; keeps the first key met on ties.
    /// </summary>
    void ResetValue()
    {

        if (valueChangedObjects.Count > 0)
        {
            object minimalKey = null;
            float bestValue = float.MinValue;

            foreach (object key in valueChangedObjects.Keys)
            {
                if (valueChangedObjects[key] > bestValue)
                {
                    minimalKey = key;
                    bestValue = valueChangedObjects[key];
                }
            }

            if (minimalKey != null)
            {
                currentEffectObject = minimalKey;
                pValue += valueChangedObjects[currentEffectObject];
            }
        }
    }
}

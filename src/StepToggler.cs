/*
 * A trigger volume that sets the FootSteps type of anything entering it to its own type, and when
 * triggerExit is on, resets it to Snow on exit. TriggerList holds the colliders currently inside,
 * without duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepToggler : MonoBehaviour
{
    public StepType type;
    public List<Collider> TriggerList;

    public bool triggerExit = true;

    void OnTriggerEnter(Collider other)
    {
        if (!TriggerList.Contains(other))
        {
            TriggerList.Add(other);
        }

        FootSteps footSteps = other.GetComponentInChildren<FootSteps>();

        if (footSteps != null)
        {
            footSteps.type = type;
        }
    }

    void OnTriggerExit(Collider other)
    {
        // With triggerExit off, the type persists after leaving and the collider also stays in
        // TriggerList.
        if (!triggerExit)
        {
            return;
        }

        FootSteps footSteps = other.GetComponentInChildren<FootSteps>();

        if (footSteps != null)
        {
            // Snow is the fallback surface on exit, whatever type was set before.
            footSteps.type = StepType.Snow;
        }

        if (TriggerList.Contains(other))
        {
            TriggerList.Remove(other);
        }
    }
}

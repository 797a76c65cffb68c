/*
 * A trigger zone that turns off a HoleEdgeItemDropper's sampling while the dropper's collider is
 * inside it. Sampling is turned back on when the collider leaves.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DontDropItemsHere : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        HoleEdgeItemDropper dropper = other.GetComponent<HoleEdgeItemDropper>();
        if (dropper)
        {
            dropper.SamplingEnabled = false;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        HoleEdgeItemDropper dropper = other.GetComponent<HoleEdgeItemDropper>();
        if (dropper)
        {
            // Exit re-enables sampling even if the collider still overlaps another such zone.
            dropper.SamplingEnabled = true;
        }
    }
}

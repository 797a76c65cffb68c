/*
 * A trigger zone that tells an entering HoleEdgeItemDropper to drop items on the edge, taking its
 * underground flag from this zone. Both flags are cleared when the dropper's collider leaves.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DropItemsOnTheEdge : MonoBehaviour
{
    [SerializeField]
    private bool m_IsUnderground;

    public void OnTriggerEnter(Collider other)
    {
        HoleEdgeItemDropper dropper = other.GetComponent<HoleEdgeItemDropper>();
        if (dropper)
        {
            dropper.DropOnEdge = true;
            dropper.Underground = m_IsUnderground;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        HoleEdgeItemDropper dropper = other.GetComponent<HoleEdgeItemDropper>();
        if (dropper)
        {
            dropper.DropOnEdge = false;
            // On exit, Underground is reset to false rather than restored to any earlier value.
            dropper.Underground = false;
        }
    }
}

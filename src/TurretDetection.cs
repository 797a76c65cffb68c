/*
 * Passes objects whose tag is in the list to the parent turret, which is found in Start. Entering
 * the trigger adds an object as a target, and leaving removes it.
 */
using System.Collections.Generic;
using UnityEngine;

internal class TurretDetection : MonoBehaviour
{
    public List<string> tags;

    private SideQuest1.Turret turret;

    private void Start()
    {
        turret = GetComponentInParent<SideQuest1.Turret>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (tags.Contains(other.tag))
        {
            turret.AddTarget(other.gameObject);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (tags.Contains(other.tag))
        {
            turret.RemoveTarget(other.gameObject);
        }
    }
}

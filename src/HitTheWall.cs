/*
 * Reports whether a collider tagged "TheWall" blocks the line from a point one unit above the
 * sender to the target, within the given distance. Up to ten hits are checked nearest first, and
 * the first one that belongs to the target or is tagged as a wall decides the result.
 */
using System.Collections.Generic;
using UnityEngine;

public static class HitTheWall
{
    static int HitCompare(RaycastHit a, RaycastHit b)
    {
       return a.distance.CompareTo(b.distance);
    }

    private static readonly RaycastHit[] m_Hits = new RaycastHit[10];
    private static readonly List<RaycastHit> m_HitsList = new List<RaycastHit>(10);

    public static bool Check<T>(Transform sender, T target, float distance) where T : Component
    {
        if (sender == null || target == null) return false;

        var count = Physics.RaycastNonAlloc(new Ray(sender.position + Vector3.up * 1f,
            target.transform.position - (sender.position + Vector3.up * 1f)), m_Hits, distance);

        m_HitsList.Clear();

        for (var i = 0; i < count; i++)
        {
            m_HitsList.Add(m_Hits[i]);
        }

        // RaycastNonAlloc returns hits in no set order, so they are sorted before the
        // nearest-first scan.
        m_HitsList.Sort(HitCompare);

        foreach (var hit in m_HitsList)
        {
            if (hit.collider.GetComponentInParent<T>() == target)
                return false;

            if (hit.collider.CompareTag("TheWall"))
                return true;
        }

        return false;
    }
}

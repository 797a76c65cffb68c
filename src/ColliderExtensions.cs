/*
 * Finds components of type T on colliders that overlap a collider's volume or a given sphere,
 * ignoring trigger colliders. Each query runs the physics overlap immediately when called. The
 * GetComponent lookup and null filtering are deferred until the result is enumerated. The default
 * layerMask of ~0 has every bit set, so all layers are included. A component can appear more than
 * once if its object has several overlapping colliders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;



public static class ColliderExtensions
{
    public static IEnumerable<T> GetObjectsInArea<T>(this BoxCollider collider, int layerMask = ~0) where T : Component
    {
        // OverlapBox takes half extents, so size is halved, and the local center is moved into
        // world space.
        Collider[] hits = Physics.OverlapBox(collider.transform.TransformPoint(collider.center),
                                                                         collider.size / 2,
                                                                         collider.transform.rotation,
                                                                         layerMask, QueryTriggerInteraction.Ignore);
        return hits.Select(col => col.GetComponent<T>())
                                   .Where(obj => obj != null);
    }

    public static IEnumerable<T> GetObjectsInArea<T>(this SphereCollider collider, int layerMask = ~0) where T : Component
    {
        Collider[] hits = Physics.OverlapSphere(collider.transform.TransformPoint(collider.center),
                                                                         collider.radius,
                                                                         layerMask, QueryTriggerInteraction.Ignore);
        return hits.Select(col => col.GetComponent<T>())
                                   .Where(obj => obj != null);
    }

    public static IEnumerable<T> GetObjectsInArea<T>(this CapsuleCollider collider, int layerMask = ~0) where T : Component
    {
        // Offset is the distance from the center to each end sphere's center along local up;
        // height 2 and radius 0.5 give 0.5, so the endpoints are center ± 0.5 up.
        var offset = collider.height / 2 - collider.radius;
        var p1 = collider.transform.TransformPoint(collider.center - Vector3.up * offset);
        var p2 = collider.transform.TransformPoint(collider.center + Vector3.up * offset);
        Collider[] hits = Physics.OverlapCapsule(p1, p2, collider.radius, layerMask, QueryTriggerInteraction.Ignore);
        return hits.Select(col => col.GetComponent<T>())
                                   .Where(obj => obj != null);
    }

    /// <summary>
    /// Not an extension and without the Component constraint, so T may be an interface that
    /// GetComponent looks up.
    /// </summary>
    public static IEnumerable<T> GetObjectsInSphere<T>(Vector3 position, float radius, int layerMask = ~0)
    {
        Collider[] hits = Physics.OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.Ignore);
        return hits.Select(col => col.GetComponent<T>())
                                   .Where(obj => obj != null);
    }

    /// <summary>
    /// Dispatches on the runtime collider type; a CapsuleCollider or any other type falls to the
    /// default and yields an empty sequence.
    /// </summary>
    public static IEnumerable<T> GetObjectsInArea<T>(this Collider collider, int layerMask = ~0) where T : Component
    {
        switch (collider)
        {
            case SphereCollider c:
                return c.GetObjectsInArea<T>(layerMask);
            case BoxCollider c:
                return c.GetObjectsInArea<T>(layerMask);
            default:
                return Enumerable.Empty<T>();
        }
    }
}

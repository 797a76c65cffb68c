/*
 * Keeps a list of Attractors that have entered a sphere trigger and, on demand, filters it down to
 * the ones this detector can currently perceive. Trigger events and AddAttractorToDetection
 * maintain the candidate list. They admit only targets whose object model is attackable and active
 * in the hierarchy. VisibleTargets runs IsAttractorVisible over each candidate and caches the
 * result for the current frame. Visibility combines a per-target radius for this detection type, a
 * tag check, a horizontal view angle, a vertical band and an optional wall test; enumerating the
 * component yields VisibleTargets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using KeyValueStorage;

[RequireComponent(typeof(SphereCollider))]
public class AIDetection : MonoBehaviour, IEnumerable<Attractor>
{
    private IObjectModel model;

    [SerializeField]
    private int VisionHeight = 2;

    public AIDetectionType Type;
    public const float c_detectionMaxRadius = 50;

    private IObjectModel Model
    {
        // Resolved on first access and cached in the field; IsAttractorVisible reads Model.id
        // before it uses the bare field, so the field is filled by the time it is needed.
        get { return model ?? (model = gameObject.FindInterfaceInGameObject<IObjectModel>(ComponentHelper.SeekPriority.ParentOnly)); }
    }

    private SphereCollider m_sphereCollider;

    private SphereCollider SphereCollider
    {
        get { return m_sphereCollider ?? (m_sphereCollider = GetComponent<SphereCollider>()); }
    }

    /// <summary>
    /// Candidates are checked for eligibility only when they enter; the gizmo loop skips null
    /// entries.
    /// </summary>
    private List<Attractor> m_attractorsInDetectionTrigger = new List<Attractor>();

    /// <summary>
    /// Total cone width in degrees; half of it is compared with the angle using integer division,
    /// so 91 behaves like 90, and 360 lets every direction pass because an angle never exceeds 180.
    /// </summary>
    public int FieldOfView = 360;

    private List<Attractor> m_CachedList = new List<Attractor>();
    private float m_LastVisibleTargetUpdateTime = 0f;

    public IEnumerable<Attractor> VisibleTargets
    {
        get
        {
            // Reuses the list only when it was built at the same Time.time and is non-empty, so an
            // empty result is rebuilt on every call in that frame. The same list instance is
            // cleared and refilled later, so callers holding it see it change.
            if (m_LastVisibleTargetUpdateTime==Time.time && m_CachedList.Count>0)
            {
               return m_CachedList;
            }
            m_LastVisibleTargetUpdateTime = Time.time;

            var lim = m_attractorsInDetectionTrigger.Count;
            m_CachedList.Clear();
            for (var i = 0; i < lim; i++)
            {
                if (IsAttractorVisible(m_attractorsInDetectionTrigger[i]))
                {
                    m_CachedList.Add(m_attractorsInDetectionTrigger[i]);
                }
            }

            return m_CachedList;
        }
    }

    public IEnumerable<Attractor> VisibleTargetsDistanceOrdered
    {
        get
        {
            // Squared distance avoids a square root and gives the same order as true distance.
            return VisibleTargets.OrderBy(t => (t.transform.position - transform.position).sqrMagnitude);
        }
    }

    public void AddAttractorToDetection(Attractor attractor)
    {
        // Null and ineligible targets are dropped; the Contains check stops duplicates when
        // several colliders of one attractor enter.
        if (!EligibleTarget(attractor))
        {
            return;
        }
        if (!m_attractorsInDetectionTrigger.Contains(attractor))
        {
            m_attractorsInDetectionTrigger.Add(attractor);
        }
    }

    private void Awake()
    {
        // Targets outside this trigger sphere never enter the candidate list, so a per-target
        // radius larger than it adds nothing.
        SphereCollider.radius = AIDetection.c_detectionMaxRadius;
    }

    private void OnTriggerEnter(Collider target)
    {
        var attractor = target.gameObject.FindComponentInGameObject<Attractor>(ComponentHelper.SeekPriority.ParentFirst);
        AddAttractorToDetection(attractor);
    }

    private void OnTriggerExit(Collider target)
    {
        var attractor = target.GetComponentInParent<Attractor>();
        if (attractor != null && m_attractorsInDetectionTrigger.Contains(attractor))
        {
            m_attractorsInDetectionTrigger.Remove(attractor);
        }
    }

    private bool EligibleTarget(Attractor target)
    {
        if (target == null)
        {
            return false;
        }

        var omodel = target.GetComponent<IObjectModel>();
        return omodel != null && omodel.Attackable && omodel.gameObject.activeInHierarchy;
    }


    private bool CheckFieldOfView(Transform self, Vector3 target)
    {
        var vectorTo = target - self.position;
        // Only the target direction is flattened with WithY(0). With FieldOfView 90, a target 40°
        // off forward passes and one at 50° fails.
        var res = Vector3.Angle(self.forward, vectorTo.WithY(0)) <= FieldOfView / 2;
        return res;
    }

    private bool CheckHeight(Transform self, Vector3 target)
    {
        var vectorTo = target - self.position;
        // VisionHeight / 2 is integer division: with 2 the band is -1 < y < 1, exclusive; with 1
        // it becomes 0 and no target passes.
        return vectorTo.y > -VisionHeight / 2 && vectorTo.y < VisionHeight / 2;
    }

    public bool IsAttractorVisible(Attractor target)
    {
        if (target == null)
        {
            return false;
        }

        var currentDetectionRadius = target.GetRadiusForEnemy(Type, Model.id);
        var currentDetectionRadiusSqr = Math.Pow(currentDetectionRadius, 2);

        var distanceToTarget = (target.transform.position - transform.position).sqrMagnitude;

        // The checks short-circuit in order, so the wall test, which uses the per-target radius,
        // runs only after the distance, tag, angle and height checks pass. Targets tagged
        // HidedPlayer never count as visible.
        return
            distanceToTarget < currentDetectionRadiusSqr &&
            !target.CompareTag("HidedPlayer") &&
            CheckFieldOfView(model.transform, target.transform.position) &&
            CheckHeight(model.transform, target.transform.position) &&
            (!target.CheckTheWall || !HitTheWall.Check(model.transform, target, currentDetectionRadius));
    }

    private void OnDrawGizmosSelected()
    {
        foreach (var item in m_attractorsInDetectionTrigger)
        {
            if (item == null)
            {
                continue;
            }
            Gizmos.color = IsAttractorVisible(item) ? Color.blue : Color.gray;
            Gizmos.DrawLine(transform.position, item.transform.position);
        }
    }

    private void OnDrawGizmos()
    {
        // Uses the field rather than Model, so nothing is drawn until the model has been resolved
        // elsewhere, for example by a visibility check.
        if (model==null)
        {
            return;
        }

        if (Type != AIDetectionType.Vision)
        {
            return;
        }
        // Draws the two edges of the view cone, 5 units long, only for vision detection.
        var v = new Vector3(Mathf.Sin(FieldOfView * Mathf.Deg2Rad / 2), 0, Mathf.Cos(FieldOfView * Mathf.Deg2Rad / 2)).normalized * 5;
        Gizmos.DrawLine(model.transform.position, model.transform.TransformPoint(v));
        Gizmos.DrawLine(model.transform.position, model.transform.TransformPoint(v.WithX(-v.x)));
    }

    public IEnumerator<Attractor> GetEnumerator()
    {
        return VisibleTargets.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return VisibleTargets.GetEnumerator();
    }
}

/*
 * Keeps an effect on the matching living actors, and on the initialized spoilage controllers, that
 * overlap this object's collider, and removes the effect when they leave. OnEnable builds the
 * overlap layer mask and starts a coroutine. While the aura has a parent and Init has run, that
 * coroutine snaps the object to its parent every half second, queries the overlapping colliders
 * and compares the result with the previous sets to apply or remove the effect. OnDisable stops
 * the coroutine and removes the effect from the actors still tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class EffectAura : PoolObject
{
    /// <summary>
    /// Seconds between overlap scans once the aura is attached and initialized; until then the loop
    /// retries every frame.
    /// </summary>
    public const float c_ActorsUpdatePeriod = 0.5f;

    public string EffectId { get; private set; }
    public AuraTarget Target { get; private set; }

    /// <summary>
    /// Set only by Init; the periodic scan does nothing with overlaps until it is true.
    /// </summary>
    private bool m_Initialized;
    private Transform m_Parent;
    private Transform Parent
    {
		get
		{
            if (m_Parent == null)
			    m_Parent = this.transform.parent;

			return m_Parent;
		}
		// The cached parent is write-once: once a non-null parent is stored, later assignments are
		// ignored, including those from OnEnable and the scan loop.
		set
		{
            if (m_Parent != null)
                return;

            m_Parent = value;
		}
	}
    public const string LEAVE_EFFECT_SUFFIX = "Leave";

    /// <summary>
    /// Stores the effect id and the target filter, and passes the range to the Range setter. It can
    /// be called before or after enabling, because the scan checks m_Initialized on every pass.
    /// </summary>
    public void Init(string effectId, AuraTarget target, float range)		
    {		
        EffectId = effectId;		
        Target = target;		
        Range = range;		
        m_Initialized = true;	
    }	
    
    /// <summary>
    /// Example: effect id "Slow" gives "SlowLeave", which is added when an actor exits and finished
    /// when it re-enters.
    /// </summary>
    private string LeaveEffectId
    {
        get { return EffectId+LEAVE_EFFECT_SUFFIX; }
    }

    public float Range
    {
        // For a non-sphere collider the range is the length of the world bounds' half-diagonal,
        // and assigning Range changes nothing.
        get { return Collider is SphereCollider ? (Collider as SphereCollider).radius : Collider.bounds.extents.magnitude; }
        set
        {
            if (Collider is SphereCollider)
                (Collider as SphereCollider).radius = value;
        }
    }

    /// <summary>
    /// Snapshot from the last scan, replaced wholesale on each pass; comparing it with the new list
    /// finds the actors that left.
    /// </summary>
    private List<IActor> m_CurrentActorsInArea = new List<IActor>();
    private List<SpoilageControllerAbstract> m_CurrentSpoilageControllers = new List<SpoilageControllerAbstract>();
    private Collider m_Collider;
    private SimpleDebugLogLimiter m_EffectMissedLimiter = new SimpleDebugLogLimiter();

    protected Collider Collider
    {
        get { return m_Collider != null ? m_Collider : (m_Collider = GetComponent<Collider>()); }
    }

    protected int CollisionMask { get; private set; }

    private void OnEnable()
    {
        Parent = transform.parent;

        // The mask is built once per enable, so a layer collision change made later applies only
        // after re-enabling.
        CollisionMask = AreaLayerMask();

        EnabeActorsUpdate();
    }

    private void OnDisable()
    {
        // Stopping the coroutine and clearing the handle lets EnabeActorsUpdate start a fresh
        // coroutine on the next enable.
        if(m_Update != null)
            StopCoroutine(m_Update);
        m_Update = null;

        Finish();
    }

    private void EnabeActorsUpdate()
    {
        if(m_Update == null)
            m_Update = StartCoroutine(PeriodicUpdate());
    }

    private Coroutine m_Update;

    private IEnumerator PeriodicUpdate()
    {
        while (gameObject.activeInHierarchy)
        {
            if (Collider.enabled)
            {
                var newParent = transform.parent;
                Parent = newParent;

                // Without a parent or before Init, the pass falls through to a one-frame wait
                // instead of the half-second delay.
                if (newParent != null && m_Initialized)
                {

                    if (transform.position != Parent.position)
                    {
                        transform.position = transform.parent.position;
                        transform.rotation = transform.parent.rotation;
                        transform.localScale = transform.parent.localScale = Vector3.one;
                    }

                    var colliders = GetColliders();

                    // get actors in area
                    var actorsInArea = new List<IActor>();
                    foreach (var col in colliders)
                    {
                        var actor = col.GetComponent<IActor>();
                        // Dead actors and actors whose identity is not initialized are left out,
                        // so they are treated as having left the area.
                        if (actor != null && !actor.Dead && actor.Identity.Initialized)
                            actorsInArea.Add(actor);
                    }

                    // TryAffect runs for everyone in range, not only for newcomers; it skips
                    // actors that already carry the effect.
                    foreach (var actor in actorsInArea) // new actors - apply effect
                        TryAffect(actor);

                    // The filter runs against the old list before it is replaced on the next line,
                    // so it yields exactly the actors that left.
                    foreach (var actor in m_CurrentActorsInArea.Where(a => !actorsInArea.Contains(a))) // who go out - remove effect
                        Unaffect(actor);

                    m_CurrentActorsInArea = actorsInArea;

                    // get spoilageControllers in area
                    var spoilageControllersInArea = new List<SpoilageControllerAbstract>();
                    foreach (var col in colliders)
                    {
                        // The controller is searched for in parents, so several colliders of one
                        // object can add the same controller more than once; the HasAuraEffect
                        // check keeps the effect applied only once.
                        var spoilageController = col.GetComponentInParent<SpoilageControllerAbstract>();
                        if (spoilageController != null && spoilageController.Initialized)
                            spoilageControllersInArea.Add(spoilageController);
                    }

                    foreach (var spoilageControlller in spoilageControllersInArea) // new spoilageControllers - apply effect
                    {
                        if (!spoilageControlller.HasAuraEffect(EffectId))
                            spoilageControlller.AddAuraEffect(EffectId);
                    }

                    foreach (var spoilageControlller in m_CurrentSpoilageControllers.Where(sc => !spoilageControllersInArea.Contains(sc))) // who go out - remove effect
                    {
                        if (spoilageControlller.HasAuraEffect(EffectId))
                            spoilageControlller.RemoveAuraEffect(EffectId);
                    }

                    m_CurrentSpoilageControllers = spoilageControllersInArea;

                    yield return new WaitForSeconds(c_ActorsUpdatePeriod);
                    continue;
                }
            }

            yield return null;
        }
    }

    protected virtual bool TryAffect(IActor actor)
    {
        // Returns false for dead or off-target actors and for actors already holding an effect
        // with this id.
        if (!CanEnterArea(actor) || actor.Effects.FirstOrDefault(a => a.Id == EffectId) != null)
            return false;

        actor.CmdAddEffect(EffectId, true);
        // Entering cancels a running leave effect so that the two do not stack.
        if (actor.Locator.EffectStorage.Has(LeaveEffectId))
            actor.CmdFinishEffect(LeaveEffectId);

        return true;
    }
    private void Unaffect(IActor actor)
    {
        if (!CanLeaveArea(actor))
            return;

        actor.CmdFinishEffect(EffectId);

        if (actor.Locator.EffectStorage.Has(LeaveEffectId))
            actor.CmdAddEffect(LeaveEffectId);
    }
    private bool CanEnterArea(IActor actor)
    {
        if (actor == null || actor.Dead)
            return false;

        // Passes when Target is All, when Target is Creature and the actor is a Creature, or when
        // Target is Player and the actor is a Player.
        if ((Target != AuraTarget.Creature || !(actor is Creature)) &&
            (Target != AuraTarget.Player || !(actor is Player)) &&
            Target != AuraTarget.All)
            return false;

        return true;
    }


    private bool CanLeaveArea(IActor actor)
    {
        return actor != null && !actor.Dead;
    }

    private int AreaLayerMask()
    {
        // Bit i is set when the physics matrix lets this collider's layer collide with layer i.
        // For example, a collider on layer 8 that ignores layer 9 leaves bit 9 clear. The Usable
        // layer is added afterwards in every case.
        var mask = 0;
        for (var i = 0; i < 32; i++)
            if (!Physics.GetIgnoreLayerCollision(Collider.gameObject.layer, i))
                mask |= 1 << i;

        mask |= 1 << LayerMask.NameToLayer("Usable");

        return mask;
    }

    protected Collider[] GetColliders()
    {
        var center = Collider.bounds.center;
        // The sphere radius comes from the world bounds extents, so the object's scale is already
        // included.
        if (Collider is SphereCollider)
            return Physics.OverlapSphere(center, Collider.bounds.extents.x, CollisionMask);

        // The box extents are the local size multiplied by localScale, halved for OverlapBox and
        // rotated with the transform.
        var extents = Vector3.Scale(((BoxCollider)Collider).size, transform.localScale);

        return Physics.OverlapBox(center, extents * 0.5f, transform.rotation, CollisionMask);
    }

    public void Finish()
    {
        foreach (var actor in m_CurrentActorsInArea)
            Unaffect(actor);

        // Clearing the list keeps a later call from removing the effect from the same actors a
        // second time.
        m_CurrentActorsInArea.Clear();
    }
}

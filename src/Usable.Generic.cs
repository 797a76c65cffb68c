/*
 * Generic base for objects a player can use from nearby, either plainly or with an item. Use and
 * UseWithItem first check the sender: alive, within usableDistance by squared distance, and not
 * blocked according to HitTheWall.Check. If the check passes, each call fans out to every entry in
 * ConnectedObjects, to every UsableBehaviour component on the same GameObject, and to this object
 * itself. Use performs itself first, while UseWithItem performs itself last. OnPointerFocus runs
 * the same check and, on success, notifies only the UsableBehaviour components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;

/// <summary>
/// Only one such component is allowed per GameObject, and TData must be a UsableData with a
/// parameterless constructor.
/// </summary>
[DisallowMultipleComponent]
public abstract class Usable<TData> : UsableBehaviour<TData>, IUsable
	where TData : UsableData, new()
{
	[SerializeField] protected float m_LifeTime = 5;
	public List <UsableCmdRpc> ConnectedObjects = new List <UsableCmdRpc>();
	[SerializeField] protected SubtitlesArea SubtitlesArea;
	[SerializeField] protected bool ShowSubtitlesForDialog;
	public float usableDistance = 2;


    private UsableBehaviour[] UsableBehaviours
    {
        // This is queried again on every access, so components added or removed at runtime are
        // seen, but each call builds a new array.
        get { return GetComponents<UsableBehaviour>(); }
    }

    private Collider m_UsableCollider;
    private Collider UsableCollider
    {
        get
        {
            // Unity's null check also treats a destroyed collider as null, so the collider is
            // looked up again after it is destroyed.
            if (m_UsableCollider == null)
                m_UsableCollider = GetComponent<Collider>();
            return m_UsableCollider;
        }
    }

    public GameObject GameObject
    {
        // The `this != null` test uses Unity's overloaded equality, so a destroyed component
        // returns null instead of throwing.
        get { return this != null && gameObject != null ? gameObject : null; }
    }

    public virtual bool IsEnabled
    {
        // A destroyed component reports false here for the same reason.
        get { return this != null && enabled; }
    }

    public virtual Transform UsableTransform
    {
        get { return transform; }
    }

    protected Transform myTransform;
    protected override void Awake()
    {
        base.Awake();
        myTransform = transform;
    }


    public virtual bool UseWithItem(Player sender, Item item)
    {
        // By default CanBeUsedWithItemBy just defers to CanBeUsedBy.
        if (CanBeUsedWithItemBy(sender, item))
        {
            foreach (UsableCmdRpc connected in ConnectedObjects)
                connected.PerformWithItem(sender, item);
            foreach (UsableBehaviour usable in UsableBehaviours)
                usable.PerformWithItem(sender, item);
            // The item variant runs this object's own handler after the connected objects and
            // behaviours, the reverse of Use.
            PerformWithItem(sender, item);
            return true;
        }
        return false;
    }

	// debugging tools
    private void OnDrawGizmosSelected()
    {
        // Shows the use radius as a wire sphere while the object is selected in the editor.
        UnityEngine.Gizmos.DrawWireSphere(UsableTransform.position, usableDistance);
    }

    public virtual bool Use(Player sender)
    {
        if (CanBeUsedBy(sender))
        {
            // Unlike UseWithItem, the object's own handler runs before its connected objects and
            // behaviours.
            Perform(sender);
            foreach (UsableCmdRpc connected in ConnectedObjects)
                connected.Perform(sender);
            foreach (UsableBehaviour usable in UsableBehaviours)
                usable.Perform(sender);
            return true;
        }
        return false;
    }

    public virtual bool CanBeUsedBy(Player sender)
    {
        // Dead is read directly, so sender must not be null here.
        bool isAlive   = !sender.Dead;
        // Compares squared lengths so no square root is needed; with usableDistance 2 the limit is
        // 4, so a player 1.5 away (2.25) passes and one 2.5 away (6.25) fails.
        bool isReachable = (sender.transform.position - UsableTransform.position).sqrMagnitude <= (usableDistance * usableDistance);
        // True when HitTheWall.Check reports no obstruction; the check measures from this
        // transform rather than from UsableTransform.
        bool hitsWalls = !HitTheWall.Check(sender?.transform, transform, usableDistance);
        // All three conditions must hold for the object to be usable.
        return isAlive && isReachable && hitsWalls;
    }

    public virtual bool CanBeUsedWithItemBy(Player sender, Item item)
    {
        // Override this to add item-specific rules on top of the basic reach check.
        return CanBeUsedBy(sender);
    }

    public virtual bool OnPointerFocus(Player sender)
    {
        if (CanBeUsedBy(sender))
        {
            // Focus goes only to UsableBehaviour components, not to ConnectedObjects.
            foreach (UsableBehaviour usable in UsableBehaviours)
                usable.Focus(sender);
            return true;
        }
        return false;
    }

    protected virtual bool CheckWalls(Player sender)
    {
        int layers    = LayerMask.GetMask("Default", "Underground");
        int usableMask = LayerMask.GetMask("Usable");

        // The ray starts 2 units above the sender's position.
        Vector3 senderPosition = new Vector3(sender.Position.x, sender.Position.y + 2, sender.Position.z);
        Vector3 usablePosition = UsableTransform.position - senderPosition;

        // This local shadows the usableDistance field, so the ray length is the exact distance to
        // the usable rather than the use radius.
        float   usableDistance     = usablePosition.magnitude;
        Vector3 usablePositionNorm = (usablePosition / usableDistance);

        RaycastHit hitBase;
        RaycastHit hitUsable;

        // Two casts along the same ray, one against the wall layers and one against the Usable
        // layer, are compared by hit distance.
        var foundBase   = Physics.Raycast(senderPosition, usablePositionNorm, out hitBase,   usableDistance, layers);
        var foundUsable = Physics.Raycast(senderPosition, usablePositionNorm, out hitUsable, usableDistance, usableMask);

        // Returns true (blocked) only when both casts hit and the wall is nearer; if the Usable
        // layer is not hit at all, the result is false.
        if (foundBase && foundUsable && hitBase.distance < hitUsable.distance)
        {
            Debug.Log("Can't use item because something hinders! (gameObject with layer: Default or Underground)");
            return true;
        }

        return false;
    }
}

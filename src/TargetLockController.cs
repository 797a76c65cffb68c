/*
 * Manages locking the player onto a creature. Callers set WantsToToggleLock or
 * WantsToPickNextTarget and call Update each frame; Update unlocks, locks or switches target,
 * raises the matching events and clears both flags. Targets come from the supplied
 * visible-creature list: a creature within 3 units is preferred, otherwise the one closest to the
 * player's facing. A lock holds only while the creature stays alive, active, on screen and inside
 * twice the lock distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TargetLockController
{
    private const float LOCK_EXIT_DISTANCE_MUL = 2.0f;
    private const float PICK_NEAREST_RADIUS = 3.0f;
    /// <summary>
    /// The exit distance is double the enter distance, so a target locked at 10 holds until it is
    /// 20 away; comparisons use squared lengths.
    /// </summary>
    private float lockExitDistanceSquared
        { get { return Mathf.Pow(m_LockDistance.value * LOCK_EXIT_DISTANCE_MUL, 2.0f); } }
    private float lockEnterDistanceSquared
        { get { return Mathf.Pow(m_LockDistance.value , 2.0f); } }
    public bool LockedOn { get; private set; }

    public Vector3 LockDirection
    {
        get
        {
            Vector3 direction = CurrentCreature.Animator.velocity;
            // Gives a point one unit ahead of the target along its animator velocity, relative to
            // the player.
            return LockPosition + direction.normalized - m_PlayerTransform.position;
        }
    }

    public Vector3 LockPosition
    {
        get { return CurrentCreature == null ? Vector3.zero : CurrentCreature.Position; }
    }

    /// <summary>
    /// Entering is tested against the lock distance, so a target is accepted only within the
    /// lock distance.
    /// </summary>
    private bool IsCreatureEnterLockOn
    {
        get
        {
            if (!IsCreatureValid(CurrentCreature))
                return false;
            return (CurrentCreature.Position - m_PlayerTransform.position).sqrMagnitude <= lockEnterDistanceSquared; 
        }
    }
    private bool IsCreatureLeaveLockOn
    {
        get
        {
            if (!IsCreatureValid(CurrentCreature))
                return true;
            // E.g. with a lock distance of 5, leaving needs a squared distance of at least 100,
            // that is, 10 units.
            return (CurrentCreature.Position - m_PlayerTransform.position).sqrMagnitude >= lockExitDistanceSquared; 
        }
    }

    public Creature CurrentCreature { get; private set; }

    private Creature PickBestTarget
    {
        get
        {
            // The current target and dead creatures are excluded, so picking the next target never
            // returns the same one.
            var visible = GetVisibleCreatures()
                .Where(c => c != CurrentCreature && !c.Dead)
                .OrderBy(c => (c.transform.position - m_PlayerTransform.position).sqrMagnitude);
            Creature first = visible.FirstOrDefault();
            if (first != null)
            {
                // Anything nearer than 3 units wins outright; otherwise the smallest angle from
                // the player's forward wins, whatever the distance.
                if ((first.transform.position - m_PlayerTransform.position).sqrMagnitude < PICK_NEAREST_RADIUS * PICK_NEAREST_RADIUS)
                    return first;
            }
            return visible.OrderBy(c => AngleToCreature(c)).FirstOrDefault();
        }
    }

    private readonly Transform m_PlayerTransform;
    private readonly Stat m_LockDistance;
    private readonly Func<IEnumerable<Creature>> GetVisibleCreatures;
    private readonly Func<bool> PlayerCanLockOn;

    //Actions
    public event Action<LockState> OnLockStateChanged = a => { };
    public event Action<IObjectModel> OnLocked = a => { };
    public event Action<IObjectModel> OnUnlocked = a => { };

    //Values
    public bool WantsToToggleLock;
    public bool WantsToPickNextTarget;

    public TargetLockController(Transform playerTransform, Stat lockDistance, Func<IEnumerable<Creature>> getVisibleCreatures, Func<bool> playerCanLockOn)
    {
        m_PlayerTransform = playerTransform;
        m_LockDistance = lockDistance;
        GetVisibleCreatures = getVisibleCreatures;
        PlayerCanLockOn = playerCanLockOn;
    }

    public void Update(float deltaTime)
    {
        if (LockedOn)
        {
            // Losing the ability to lock, a toggle press, or the target becoming invalid or too
            // far all unlock. The method returns here, so the same press does not relock in this
            // frame.
            if (!PlayerCanLockOn() || WantsToToggleLock || IsCreatureLeaveLockOn)
            {
                var oldCreature = CurrentCreature;
                LockedOn = false;
                CurrentCreature = null;
                WantsToToggleLock = false;
                OnLockOnStateChanged(LockState.Unlocked);
                OnUnlocked(oldCreature);
                return;
            }
        }

        if (!LockedOn && PlayerCanLockOn() && WantsToToggleLock)
        {
            CurrentCreature = PickBestTarget;
            // A picked target that is outside the enter distance or off screen, or no target at
            // all, leaves the lock off.
            LockedOn = IsCreatureEnterLockOn;
            WantsToToggleLock = false;
            if (LockedOn)
            {
                OnLockOnStateChanged(LockState.Locked);
                OnLocked(CurrentCreature);                
            }
            else
            {
                CurrentCreature = null;
            }
            return;
        }

        // Switching needs another candidate; if there is none, the current lock stays.
        if (LockedOn && WantsToPickNextTarget)
        {
            Creature next = PickBestTarget;
            if (next != null)
            {
                Creature oldCreature = CurrentCreature;

                CurrentCreature = next;
                OnLockOnStateChanged(LockState.TargetChanged);
                OnUnlocked(oldCreature);
                OnLocked(CurrentCreature);
            }
        }

        // Requests are one-shot: any not handled are dropped each frame rather than kept for
        // later.
        WantsToPickNextTarget = false;
        WantsToToggleLock = false;
    }

    private void OnLockOnStateChanged(LockState state)
    {
        OnLockStateChanged(state);
        string text = "Target Lock: " + state;
        if (LockedOn)
        {
            text += "  Creature id: " + CurrentCreature.id;
        }        
    }

    private float AngleToCreature(Creature creature)
    {
        return Vector3.Angle(m_PlayerTransform.forward, creature.Position - m_PlayerTransform.position);
    }

    private bool IsCreatureValid(Creature creature)
    {
        return creature != null && creature.gameObject.activeInHierarchy && !creature.Dead && IsCreatureInViewport(creature);
    }

    private bool IsCreatureInViewport(Creature creature)
    {
        Vector3 viewportPoint = Camera.main.WorldToViewportPoint(creature.Position);
        // Strictly inside the 0 to 1 viewport square; points exactly on the edge count as off
        // screen.
        return viewportPoint.x > 0.0f &&
                viewportPoint.x < 1.0f &&
                viewportPoint.y > 0.0f &&
                viewportPoint.y < 1.0f;
    }
}

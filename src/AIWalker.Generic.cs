/*
 * Drives a networked actor along a NavMesh toward a target object or point, with the work done
 * only on the instance that holds authority. Awake sets up the agent and, where it can, swaps a
 * capsule collider for a CharacterController, so the agent plans positions while the controller
 * moves the body. AuthSetTarget writes the target UID into the replicated Data and the cached
 * TargetParams. The Finding coroutines wait until the agent is on the NavMesh and then set a
 * destination snapped onto the mesh. Each frame, OnUpdate keeps the agent enabled, re-aims at a
 * moving target, feeds Speed and Rotation to the animator and moves the controller, while
 * OnAnimatorMove lets root motion drive position during sprint.
 */
using System;
using System.Collections;
using System.Linq;
using Transport;
using UnityEngine;
using UnityEngine.AI;

public class AIWalker<T> : Actor<T> where T : AIWalkerData, new()
{
    /// <summary>
    /// Holds the target object, whether to turn toward it while idle, and the distance at which a
    /// running path is dropped; it is rebuilt whole on every change.
    /// </summary>
    private struct TargetParams
    {
        public readonly IObjectModel Object;
        public readonly bool RotateTowards;
        public readonly float StoppingDistance;

        public TargetParams(IObjectModel obj = null, bool rotate = false, float stoppingDistance = 0)
        {
            Object = obj;
            RotateTowards = rotate;
            StoppingDistance = stoppingDistance;
        }
    }

    private TargetParams m_Target;
    [SerializeField]
    bool m_CheckTargetVisibility = false;

    private Animator m_Animator;
    private NavMeshAgent m_NavMeshAgent;
    private CharacterController m_Controller;

    private const float activePercent = 0.9f;
    private const float nextDistance = 0.75f;
    /// <summary>
    /// Search radius in units for snapping both this actor's position and the target position onto
    /// the NavMesh in TrajectoryTo.
    /// </summary>
    private const float closestPointRadius = 5;
    private readonly WaitForSeconds waitGrid = new WaitForSeconds(1f);
    private readonly Vector3[] near = { Vector3.back, Vector3.right, Vector3.left, Vector3.forward };
    private float m_LastFindingTime;
    public static float FindingTime = 0.5f;
    /// <summary>
    /// Last destination requested through TrajectoryTo; only OnDrawGizmos reads it.
    /// </summary>
    private Vector3 lastTargetPosition;

    /// <summary>
    /// Unscaled time of the last agent re-enable check, which limits that check to about ten times
    /// per second.
    /// </summary>
    private float m_LastUpdateTime = 0;
    /// <summary>
    /// Set by OnAnimatorMove while sprinting; OnUpdate uses its change back to false to hand
    /// steering back to the agent.
    /// </summary>
    private bool m_IsSprint;
    /// <summary>
    /// Flattened forward from the previous frame, compared with the current one to derive the
    /// animator Rotation value.
    /// </summary>
    private Vector3 m_PrevForward;
    /// <summary>
    /// m_Rotation and m_Speed are the smoothed values, and m_RotationSpeed and m_Acceleration are
    /// their SmoothDamp velocities.
    /// </summary>
    private float m_Rotation;
    private float m_RotationSpeed;
    private float m_Acceleration;
    private float m_Speed;

    public IObjectModel Target => m_Target.Object;
    /// <summary>
    /// The cast to Behaviour uses Unity's overloaded null check, so a destroyed target counts as
    /// missing even while the C# reference is still set.
    /// </summary>
    public bool HasTarget => Data.CurrentTargetUID.IsValid && Target != null && (Behaviour)Target != null && Target.gameObject != null;
    public bool HasPath => m_NavMeshAgent != null && m_NavMeshAgent.hasPath;
    public bool CanMove => m_NavMeshAgent != null && m_NavMeshAgent.isOnNavMesh;

    /// <summary>
    /// Path requests wait on this: the instance must hold authority and its agent must already be
    /// placed on the NavMesh.
    /// </summary>
    protected bool CanFind => HasAuthority && m_NavMeshAgent.isOnNavMesh;

    /// <summary>
    /// A static field in a generic class exists once per closed type, so each T runs this setup
    /// once.
    /// </summary>
    static bool s_StaticInit = false;
    protected override void Awake()
    {
        if(!s_StaticInit)
        {
            s_StaticInit = true;
            NavMesh.pathfindingIterationsPerFrame = 500;
        }

        base.Awake();

        m_Animator = GetComponent<Animator>();

        m_NavMeshAgent = GetComponent<NavMeshAgent>();
        // The agent starts disabled; OnUpdate enables it later, and only on the authoritative
        // instance.
        m_NavMeshAgent.enabled = false;

        m_PrevForward = transform.forward.WithY(0).normalized;

        // The agent only plans and does not move the transform, unless no CharacterController ends
        // up present (see below).
        m_NavMeshAgent.updatePosition = false;
        m_Controller = GetComponent<CharacterController>();
        if (m_Controller == null)
        {
            CapsuleCollider obstacleCollider = GetComponent<CapsuleCollider>();
            if (obstacleCollider != null)
            {
                // An upright capsule is replaced: the controller copies its radius, height and
                // centre, and the capsule is destroyed.
                if (obstacleCollider.direction == 1) // Y-axis
                {
                    m_Controller = gameObject.AddComponent<CharacterController>();
                    m_Controller.radius = obstacleCollider.radius;
                    m_Controller.height = obstacleCollider.height;
                    m_Controller.center = obstacleCollider.center;
                    Destroy(obstacleCollider);
                }
                // A capsule lying along Z stays in place; the controller takes the agent's radius
                // and stands one capsule diameter tall. For example, a capsule radius of 0.4 gives
                // height 0.8 with the centre at y 0.4.
                if (obstacleCollider.direction == 2) // Z-axis
                {
                    m_Controller = gameObject.AddComponent<CharacterController>();
                    m_Controller.radius = m_NavMeshAgent.radius;
                    m_Controller.height = 2 * obstacleCollider.radius;
                    m_Controller.center = new Vector3(0, obstacleCollider.radius, 0);
                }
            }
        }
        // With no controller, the agent moves the transform itself.
        if (m_Controller == null)
        {
            m_NavMeshAgent.updatePosition = true;
        }
    }

    void OnDisable()
    {
        // ResetPath is only valid while the agent is on the NavMesh, so an off-mesh agent is just
        // disabled.
        if (m_NavMeshAgent.isOnNavMesh)
        {
            m_NavMeshAgent.ResetPath();
        }
        m_NavMeshAgent.enabled = false;
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        // Only the UID is replicated, so after a load the rotate flag and the stopping distance
        // take their defaults, false and 0.
        if (Data.CurrentTargetUID.IsValid)
        {
            m_Target = new TargetParams(Locator.ObjectCreator.Get<IObjectModel>(Data.CurrentTargetUID));
        }
    }

    protected virtual void Stop()
    {
        if (!HasAuthority || !m_NavMeshAgent.isOnNavMesh)
        {
            return;
        }
        m_NavMeshAgent.ResetPath();
    }

    public void ClearPath()
    {
        Stop();
    }

    public virtual void AuthSetTarget(IObjectModel target, bool rotate = false, float stoppingDistance = 0)
    {
        // A null target becomes the invalid UID, which clears the target.
        AuthSetTarget(target == null ? KeyValueStorage.UID.Invalid : target.uid, rotate, stoppingDistance);
    }

    public virtual void AuthSetTarget(KeyValueStorage.UID targetUID, bool rotate = false, float stoppingDistance = 0)
    {
        if (!HasAuthority)
        {
            m_AuthSetTargetAuthorityLogLimiter.LogError(
                "AuthSetTarget requires authority! My UID " + UID + " object " + gameObject.name, gameObject
            );
            return;
        }

        var current = Data.CurrentTargetUID;
        Data.CurrentTargetUID = targetUID;

        SetDirty(nameof(AuthSetTarget));

        // The cache is only rebuilt for a valid UID; HasTarget checks the UID first, so a cleared
        // target reads as absent.
        if (Data.CurrentTargetUID.IsValid)
        {
            m_Target = new TargetParams(Locator.ObjectCreator.Get<IObjectModel>(Data.CurrentTargetUID), rotate, stoppingDistance);
        }

        // Re-setting the same UID still refreshes rotate and stopping distance above, but skips
        // the ownership handoff.
        if (current == targetUID)
        {
            return;
        }

        // For optimization - if target player is from not my client do not sync from its client
        var targetPlayer = Locator.ObjectCreator.Get<Player>(targetUID);
        if (targetPlayer != null && !targetPlayer.HasAuthority)
        {
            // First throws if no PlayerInfos entry has this player UID.
            var pi = Locator.ObjectCreator.DirectorReplica.PlayerInfos.First(x => x.PlayerUID == targetUID);
            // Temporary ownership of this walker goes to the client that controls the targeted
            // player.
            LocalClient.SetTemporaryOwner(pi.ClientId, UID);
        }
    }

    public void AuthRotateTowardsTarget(bool rotate)
    {
        if (!HasAuthority)
        {
            return;
        }

        // Only the rotate flag changes; the object and the stopping distance are kept.
        m_Target = new TargetParams(m_Target.Object, rotate, m_Target.StoppingDistance);
    }

    public virtual void ResetPath()
    {
        if (!HasAuthority)
        {
            return;
        }

        if (m_NavMeshAgent.hasPath)
        {
            m_NavMeshAgent.ResetPath();
        }
    }

    /// <summary>
    /// The wait here uses the stored target through HasTarget, but the path is aimed at the
    /// position of the target argument.
    /// </summary>
    public IEnumerator Finding(IObjectModel target, float nextTime = 0)
    {
        while (!CanFind)
        {
            yield return null;
        }
        if (HasTarget)
        {
            yield return TrajectoryTo(target.Position, nextTime);
        }
    }

    public IEnumerator Finding(Vector3 targetPosition, float nextTime = 0)
    {
        while (!CanFind)
        {
            yield return null;
        }
        yield return TrajectoryTo(targetPosition, nextTime);
    }

    private IEnumerator TrajectoryTo(Vector3 targetPosition, float nextTime)
    {
        lastTargetPosition = targetPosition;
        NavMeshHit myNavHit;
        myNavHit = new NavMeshHit();
        NavMeshHit targetNavHit;
        targetNavHit = new NavMeshHit();

        // Both ends are snapped to the nearest NavMesh point within closestPointRadius.
        NavMesh.SamplePosition(this.Position, out myNavHit, closestPointRadius, NavMesh.AllAreas);
        NavMesh.SamplePosition(targetPosition, out targetNavHit, closestPointRadius, NavMesh.AllAreas);
        // If the target is not near the mesh, a ray cast 100 units down onto the Ground layer
        // finds the surface beneath it, and that point is sampled instead.
        if (!targetNavHit.hit && Physics.Raycast(targetPosition,Vector3.down, out RaycastHit hit, 100,   1 << LayerMask.NameToLayer("Ground"))) // try to find position under
        {
            NavMesh.SamplePosition(hit.point, out targetNavHit, closestPointRadius, NavMesh.AllAreas);
        }

        // If either end can't be placed on the mesh, the coroutine ends without changing the
        // current path.
        if (!myNavHit.hit || !targetNavHit.hit)
        {
            yield break;
        }

        if (!Dead)
        {
            m_NavMeshAgent.SetDestination(targetNavHit.position);
        }
    }


    public void AuthTurnToTarget()
    {
        if (Target == null)
        {
            return;
        }
        // updatePosition stays off until the sprint-exit branch in OnUpdate sets it again, and
        // that branch does so only when there is no controller.
        m_NavMeshAgent.updatePosition = false;
        m_NavMeshAgent.SetDestination(Target.Position);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Nothing is simulated while the game is paused.
        if (Time.timeScale == 0)
        {
            return;
        }

        if (HasAuthority && !Dead)
        {
            if (Time.unscaledTime - m_LastUpdateTime > 0.1f)
            {
                // An agent that is disabled or off the mesh is switched off and on, so Unity tries
                // to place it on the NavMesh again.
                if (!m_NavMeshAgent.isOnNavMesh || !m_NavMeshAgent.enabled)
                {
                    m_NavMeshAgent.enabled = false;
                    m_NavMeshAgent.enabled = true;
                }
                m_LastUpdateTime = Time.unscaledTime;
            }

            if (!m_NavMeshAgent.isOnNavMesh)
            {
                return;
            }

            // During sprint, OnAnimatorMove moves the body by root motion, so the agent neither
            // rotates nor positions it.
            if (Control.IsSprint)
            {
                m_NavMeshAgent.updateRotation = false;
                m_NavMeshAgent.updatePosition = false;
            }

            if (m_IsSprint && !Control.IsSprint)
            {
                m_NavMeshAgent.updateRotation = true;
                // Issuing the same destination again makes the agent replan from wherever
                // sprinting left the body.
                m_NavMeshAgent.SetDestination(m_NavMeshAgent.destination);
                m_IsSprint = false;
                if (m_Controller == null)
                {
                    m_NavMeshAgent.updatePosition = true;
                }
            }

            if (HasTarget)
            {
                if (m_NavMeshAgent.hasPath)
                {
                    // If the live target is within the stopping distance, the path is dropped. For
                    // example, with a stopping distance of 2 and a gap of 1.5 the path is reset; a
                    // stopping distance of 0 never triggers this.
                    if (Vector3.Distance(transform.position, m_Target.Object.Position) < m_Target.StoppingDistance)
                    {
                        m_NavMeshAgent.ResetPath();
                    }
                    else if (m_NavMeshAgent.steeringTarget == m_NavMeshAgent.pathEndPosition)
                    {
                        m_NavMeshAgent.SetDestination(Target.Position);
                    }
                }
                else
                {
                    if (Control.CanMove && m_Target.RotateTowards)
                    {
                        Vector3 toTarget = Target.Position - transform.position;
                        if (toTarget != Vector3.zero)
                        {
                            Quaternion lookRotation = Quaternion.LookRotation(toTarget.normalized, transform.up);
                            // With no path, the actor turns in place at half the agent's
                            // angularSpeed; for example, 120 gives 60 degrees per second.
                            transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, m_NavMeshAgent.angularSpeed / 2 * Time.deltaTime);
                        }
                    }
                }
            }

            float targetSpeed = (Control.CanMove && m_NavMeshAgent.hasPath) ? Stat.baseSpeed * GetStat(StatType.Speed).value : 0;
            m_Speed = Mathf.SmoothDamp(m_Speed, targetSpeed, ref m_Acceleration, 0.1f);
            Control.TrySetFloat("Speed", m_Speed);
            Vector3 forward = transform.forward.WithY(0).normalized;
            // The yaw change per second is scaled so that a 60 degrees per second turn maps to 1,
            // then clamped. For example, 3 degrees in 0.02 s is 150 degrees per second, giving
            // 2.5, clamped to 1.
            float rotation = Mathf.Clamp(Vector3.SignedAngle(m_PrevForward, forward, Vector3.up) / 60 / Time.deltaTime, -1, 1);
            m_Rotation = Mathf.SmoothDamp(m_Rotation, rotation, ref m_RotationSpeed, 0.2f);
            Control.TrySetFloat("Rotation", m_Rotation);
            m_PrevForward = forward;

            if (m_Controller != null)
            {
                // The controller moves the body to the position the agent simulated, so collisions
                // come from the CharacterController.
                m_Controller.Move(m_NavMeshAgent.nextPosition - transform.position);
            }
        }
        else
        {
            // The agent runs only on the authoritative instance while the actor is alive.
            m_NavMeshAgent.enabled = false;
        }
    }
    /// <summary>
    /// Returns true when the target lies within angle degrees of the facing direction and no ray
    /// from one unit above this actor hits a blocking layer within distance.
    /// </summary>
    protected virtual bool ClearToTarget(float distance, float angle, bool isAttack = false)
    {
        if (!HasTarget)
        {
            return false;
        }
        Vector3 toTarget = Target.Position - this.Position;

        if (Vector3.Angle(transform.forward, toTarget) > angle)
        {
            return false;
        }
        return !Physics.Raycast(Position + Vector3.up, toTarget, distance, LayerMask.GetMask("Default", "Building", "Ground", "Resource", "Obstacle", "Underground"));
    }
    private SimpleDebugLogLimiter m_AuthSetTargetAuthorityLogLimiter = new SimpleDebugLogLimiter();
    void OnAnimatorMove()
    {
        if (Control.IsSprint)
        {
            // During sprint, the root-motion step is snapped to the NavMesh within one unit and
            // written to both the transform and the agent. If no mesh point is found, the body
            // stays put for that frame.
            if (NavMesh.SamplePosition(transform.position + m_Animator.deltaPosition, out NavMeshHit hit, 1, NavMesh.AllAreas))
            {
                transform.position = m_NavMeshAgent.nextPosition = hit.position;
            }
            m_IsSprint = true;
        }
        else
        {
            if (Time.deltaTime != 0)
            {
                // Otherwise the agent's speed follows the animation; for example, moving 0.05
                // units in 0.02 s sets it to 2.5.
                m_NavMeshAgent.speed = m_Animator.deltaPosition.magnitude / Time.deltaTime;
            }
        }
    }

    protected virtual void OnDrawGizmos()
    {
        try
        {
            if (m_NavMeshAgent == null || !m_NavMeshAgent.hasPath)
            {
                return;
            }

            Gizmos.color = Color.red;
            Gizmos.DrawLine(lastTargetPosition, transform.position);
            Gizmos.DrawCube(lastTargetPosition, new Vector3(0.5f, 0.5f, 0.5f));

            Gizmos.color = Color.blue;
            var corners = m_NavMeshAgent.path.corners;
            // A blue line runs from the actor to the first corner and then along each following
            // pair of corners.
            if (corners.Length > 0)
            {
                Gizmos.DrawLine(transform.position, corners[0]);
                if (corners.Length > 1)
                {
                    for (int i = 0; i < corners.Length - 1; i++)
                    {
                        Gizmos.DrawLine(corners[i], corners[i + 1]);
                    }
                }
            }
        }
        catch (IndexOutOfRangeException exception)
        {
            Debug.LogError(exception);
        }
    }
}

/*
 * Moves and turns a creature on the authority side. The rotation is smoothed toward the input
 * direction, and a forward velocity depends on how sharply the creature is turning. The results
 * are published as animator floats. A sprint attack locks steering until attacking becomes
 * possible again or the attack state ends. Other members forward animation flags and sound
 * commands to the creature's sound component.
 */
using UnityEngine;

public class CreatureControl : Control
{
    /// <summary>
    /// Rotation and movement state is shared with subclasses such as the direct follower control,
    /// and `OnEnable` resets it.
    /// </summary>
    protected float rotationVelocityX;
    protected float rotationVelocityY;
    /// <summary>
    /// `rotation` is the normalised yaw rate last written to the animator; `AuthMove` later turns
    /// it into its absolute value.
    /// </summary>
    protected float rotation;
    protected float maxAngle = 40f;
    protected Vector3 velocity;
    protected Vector3 acceleration;
    protected bool isSptint;

    /// <summary>
    /// `direction` must have a squared length above this before it sets a heading; smaller inputs
    /// aim at zero angles.
    /// </summary>
    private static float m_MinDirection = 0.00001f;
    private Rigidbody m_Rigidbody;
    private float m_Speed;

    public Creature Creature { get; private set; }

    public override bool IsSprint
    {
        get { return isSptint; }
    }

    public float LastSprintTime { get; private set; }

    public Rigidbody Body
    {
        // Fetches the `Rigidbody` on first access and caches it.
        get { return m_Rigidbody ?? (m_Rigidbody = GetComponent<Rigidbody>()); }
    }

    protected override void Awake()
    {
        base.Awake();

        Creature = GetComponent<Creature>();
    }

    protected override void OnEnable()
    {
        rotationVelocityX = 0f;
        rotationVelocityY = 0f;
        rotation = 0f;
        velocity = Vector3.zero;
        acceleration = Vector3.zero;
        isSptint = false;
    }

    public override float AuthMove(Vector3 direction, float intensity)
    {
        // Both smoothing times below divide by `speed`, so every use of them is guarded by `speed
        // > 0f`.
        var speed = SpeedStat.value * Stat.baseSpeed;
        // A running sprint ends as soon as attacking is allowed again.
        if (isSptint && CanAttack)
            isSptint = false;

        if (!isSptint && speed > 0f && CanMove)
        {
            var target = Vector3.zero;
            if (direction.sqrMagnitude > m_MinDirection)
            {
                var targetRotation = Quaternion.LookRotation(direction);
                target = targetRotation.eulerAngles;
            }

            if (!Creature.Control.IsRotationBlocked)
            {
                // Pitch is only allowed for input longer than 0.5, and is then limited to
                // ±`maxAngle`; shorter input forces a flat target pitch.
                var maximum = maxAngle * (direction.magnitude > 0.5f ? 1 : 0);
                // `DeltaAngle` maps 0..360 Euler values to -180..180, so a target pitch of 350°
                // counts as -10° and is only clamped if it exceeds the limit.
                if (Mathf.DeltaAngle(0f, target.x) > maximum)
                {
                    target.x = maximum;
                }

                if (Mathf.DeltaAngle(0f, target.x) < -maximum)
                {
                    target.x = -maximum;
                }

                var euler = transform.eulerAngles;

                // NaN velocities would poison every later `SmoothDampAngle` call, so they are
                // reset before use.
                if (float.IsNaN(rotationVelocityY))
                {
                    rotationVelocityY = 0f;
                }

                if (float.IsNaN(rotationVelocityX))
                {
                    rotationVelocityX = 0f;
                }

                // Smooth time is `1/speed`, so a speed of 4 gives 0.25 s and faster creatures turn
                // more quickly.
                euler.x = Mathf.SmoothDampAngle(euler.x, target.x, ref rotationVelocityX, 1f / speed);
                euler.y = Mathf.SmoothDampAngle(euler.y, target.y, ref rotationVelocityY, 1f / speed);

                if (float.IsNaN(euler.x))
                    euler.x = transform.eulerAngles.x;

                if (float.IsNaN(euler.y))
                    euler.y = transform.eulerAngles.y;
                
                transform.eulerAngles = euler;

                // Normalises the yaw angular velocity by speed and a factor of 60 for the
                // animator's `Rotation` float.
                rotation = rotationVelocityY / speed / 60;
                AuthSetFloat("Rotation", rotation);
            }
        }

        if (CanMove && intensity > 0f && speed > 0f)
        {
            // Stores the absolute rotation back into `rotation` and clamps it to 0.5..1. The
            // factor `(1 - abs) / 0.5` then gives 1 at 0.5, 0.5 at 0.75 and 0 at 1, so sharp turns
            // slow the creature down to a stop.
            var absRotation = Mathf.Clamp(rotation = rotation > 0 ? rotation : -rotation, .5f, 1);
            Vector3 velo = (1 - absRotation) / 0.5f * transform.forward * speed;

            // Only the `velocity` magnitude is used here, as the animator `Speed` value; this
            // method does not move the transform itself.
            velocity = Vector3.SmoothDamp(velocity, velo, ref acceleration, 0.5f / speed);
        }
        else
            velocity = acceleration = Vector3.zero;

        AuthSetFloat("Speed", m_Speed = velocity.magnitude);

        // `intensity` is returned unchanged.
        return intensity;
    }
    

    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo + 
                   "\nCurrent speed: " + m_Speed +
                   "\nAnimator float speed: " + GetFloat("Speed") +
                   "\nVelocity: " + velocity +
                   "\nAcceleration: " + acceleration +
                   "\n";
        }
    }

    public override void AuthAttack()
    {
        base.AuthAttack();

        Creature.Sound.CmdPlay(SoundType.CreatureAttack, 10, false, true);
    }

    public void GrowlStart()
    {
        Creature.Sound.CmdLoop(SoundType.CreatureGrowl, 10);
    }

    public void GrowlStop()
    {
        Creature.Sound.CmdStopLoop();
    }

    public void WoundedStart()
    {
        Creature.Sound.CmdPlay(SoundType.CreatureWounded, 10, false, true);
    }

    public void WoundedStop()
    {
        Creature.Sound.CmdStopLoop();
    }

    public void AuthEatStart()
    {
        AuthSetBool("Eat", true);
        Creature.Sound.CmdLoop(SoundType.CreatureEat, 10);
    }

    public void AuthEatStop()
    {
        AuthSetBool("Eat", false);
        Creature.Sound.CmdStopLoop();
    }

    /// <summary>
    /// Faces the target directly and zeroes the turning state so smoothing starts fresh. It blocks
    /// attacks and sets the sprint flag, so `AuthMove` stops steering until `CanAttack` is true
    /// again.
    /// </summary>
    public void AuthAttackSprint(Vector3 target)
    {
        Creature.Sound.CmdPlay(SoundType.CreatureAttack, 10, false, true);
        AuthSetFloat("Rotation", rotation);
        AuthSetCanAttack(AttackBlocker.Attack, false);
        AuthSetTrigger("AttackSprint");
        transform.forward = target - Creature.Position;
        rotationVelocityX = 0f;
        rotationVelocityY = 0f;
        rotation = 0f;
        isSptint = true;
        LastSprintTime = Time.time;
    }

    protected override void AuthEndAttackState()
    {
        base.AuthEndAttackState();

        // Clearing the sprint flag only matters on the authority, which is the side that runs
        // `AuthMove`.
        if (HasAuthority)
            isSptint = false;
    }
}

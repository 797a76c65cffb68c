/*
 * Replaces the base movement with ground-following movement. Each call first snaps the creature
 * onto the ground found by a downward sphere cast. It then smoothly turns the yaw toward the input
 * direction and tilts toward the ground normal. Finally it integrates a velocity scaled by
 * intensity straight into the transform position.
 */
using UnityEngine;

public class CreatureDirectFollowerControl : CreatureControl
{
    [SerializeField]
    private LayerMask m_CheckLayers;

    [SerializeField]
    private float m_GroundOffset;
    
    public override float AuthMove(Vector3 direction, float intensity)
    {
        RaycastHit hit;
        // The cast starts 1 unit above the pivot and reaches 3 units down, with a radius of 0.5.
        var position = transform.position + Vector3.up;
        var castDirection = -Vector3.up * 3;
        if (Physics.SphereCast(position, .5f, castDirection, out hit, 3.0f, m_CheckLayers))
        {
            // Places the creature at the hit point along the cast plus `m_GroundOffset`; if
            // nothing is hit, the position is left as it was.
            transform.position = position + castDirection.normalized * hit.distance + Vector3.up * m_GroundOffset;
        }
        
        var speed = SpeedStat.value * Stat.baseSpeed;

        if (speed > 0f)
        {
            Vector3 target = transform.eulerAngles;
            // A zero direction keeps the current angles as the target, so the creature keeps its
            // heading.
            if (direction != Vector3.zero)
            {
                target = Quaternion.LookRotation(direction, Vector3.up).eulerAngles;
            }

            var maximum = maxAngle * (direction.magnitude > 0.5f ? 1 : 0);
            if (Mathf.DeltaAngle(0f, target.x) > maximum)
            {
                target.x = maximum;
            }

            if (Mathf.DeltaAngle(0f, target.x) < -maximum)
            {
                target.x = -maximum;
            }

			var euler = transform.eulerAngles;
            // Only yaw is smoothed here; pitch and roll come from the ground alignment below.
            euler.y = Mathf.SmoothDampAngle(euler.y, target.y, ref rotationVelocityY, 1f / speed);
			transform.eulerAngles = euler;

			var groundRotation = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;
			// Blends toward the ground normal at a rate of `deltaTime * 5` per frame instead of
			// snapping to it.
			transform.rotation = Quaternion.Slerp(transform.rotation, groundRotation, Time.deltaTime * 5);
            rotation = rotationVelocityY / speed / 60;
        }

        if (CanMove && intensity > 0f && speed > 0)
        {
            var absRotation = Mathf.Clamp(rotation = rotation > 0 ? rotation : -rotation, .5f, 1);
            // Same turn-based slowdown as the base class, but additionally scaled by
            // `Clamp01(intensity)`, so the follower's distance-based intensity slows it down.
            Vector3 velo = (1 - absRotation) / 0.5f * transform.forward * speed  * Mathf.Clamp01(intensity);
            velocity = Vector3.SmoothDamp(velocity, velo, ref acceleration, 0.5f / speed);
        }
        else
            velocity = acceleration = Vector3.zero;
        
        // Unlike the base control, this method moves the transform directly each frame.
        transform.position += velocity * Time.deltaTime;
        
        return intensity;
    }
}

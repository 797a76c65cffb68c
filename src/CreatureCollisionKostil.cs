/*
 * Adds a trigger capsule on the player's layer. While an Enemy-layer collider is inside that
 * capsule, physical collision between the stored player collider and it is turned off, and it is
 * restored when the collider leaves.
 */
using UnityEngine;

public class CreatureCollisionKostil : MonoBehaviour
{
    private Collider m_PlayerCollider;

    public void SetPlayerCollider(Collider collider, Vector3 capsuleCenter, float capsuleRadius, float capsuleHeight)
    {
        m_PlayerCollider = collider;
        var capsule = gameObject.AddComponent<CapsuleCollider>();
        capsule.center = capsuleCenter;
        capsule.height = capsuleHeight;
        capsule.radius = capsuleRadius;
        capsule.isTrigger = true;
        // The trigger takes the player's layer, so it overlaps whatever the layer matrix lets the
        // player touch. SetPlayerCollider must run before any trigger event, because the handlers
        // use m_PlayerCollider.
        gameObject.layer = collider.gameObject.layer;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            Physics.IgnoreCollision(m_PlayerCollider, other, true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            Physics.IgnoreCollision(m_PlayerCollider, other, false);
        }
    }
}

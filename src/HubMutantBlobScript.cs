/*
 * Networked acid blob projectile whose replicated BlobData carries its creator and a collision
 * flag. On the authority, the first collision with a layer in m_Mask does several things: it plays
 * a sound, starts a removal timeout, clears the flag and marks the data dirty, damages nearby
 * players, spawns mutant crabs and hides the blob. Other peers run the same hiding step when
 * deserialized data shows the flag cleared. Update removes the object once the timeout check
 * passes.
 */
using System;
using UnityEngine;
using NetObjects;

public class HubMutantBlobScript : NetBehaviour<BlobData>
{
    [SerializeField] LayerMask m_Mask;
    [SerializeField] ParticleSystem m_Particles;
    [SerializeField] int m_CrabCount = 2;

    private Rigidbody m_Rigidbody;
    private Sound m_Sound;
    private Rigidbody Rigidbody
    {
        get
        {
            if (m_Rigidbody == null) { m_Rigidbody = GetComponent<Rigidbody>(); }
            return m_Rigidbody;
        }
    }
    private Sound Sound
    {
        get
        {
            if (m_Sound == null) { m_Sound = GetComponent<Sound>(); }
            return m_Sound;
        }
    }

    private const float DESTROY_DURATION = 3f;

    public KeyValueStorage.UID CreatorUID { get { return Data.Creator; } }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();

        if (HasAuthority) { return; }

        // A peer without authority learns of the explosion only through replication. A
        // ShouldHandleCollision of false means the authority has already exploded, so the blob is
        // hidden locally.
        if (!Data.ShouldHandleCollision) { DestroyBlob(); }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Layer test: for layer 9, 1 << 9 is 512, so the blob explodes only if bit 512 is set in
        // m_Mask. AuthExplode clears ShouldHandleCollision, so later collisions do not explode it
        // again.
        if (HasAuthority && Data.ShouldHandleCollision && ((m_Mask.value & (1 << collision.gameObject.layer)) > 0))
        {
            AuthExplode();
        }
    }

    private void AuthExplode()
    {
        Sound.CmdPlay("BlobDestroy", 10f, true, false);

        Data.TimeToDestroyLeft = StartTimeout();
        Data.ShouldHandleCollision = false;

        // Marks the new timeout and flag for replication, which is what reaches PostDeserialize on
        // other peers.
        SetDirty();

        AuthAreaDamage();
        AuthSpawnCrabs(m_CrabCount);

        DestroyBlob();
    }
    private void DestroyBlob()
    {
        Rigidbody.velocity = Vector3.zero;
        Rigidbody.useGravity = false;
        m_Particles.Play();
        GetComponent<MeshRenderer>().enabled = false;
    }
    private void Update()
    {
        if (AuthCheckTimeout(ref Data.TimeToDestroyLeft, DESTROY_DURATION))
        {
            Identity.Remove();
        }
    }

    private void AuthAreaDamage()
    {
        foreach (Collider c in Physics.OverlapSphere(transform.position, 2f))
        {
            if (c.gameObject.CompareTag("Player"))
            {
                IActor actorHit = c.GetComponent<IActor>();
                if (actorHit != null)
                {

                    actorHit.CmdAddEffect("Acid", false);
                    actorHit.GetComponent<IObjectModel>().CmdGetHit(UID, transform.position, 10f);
                    
                }
            }
        }
    }

    private void AuthSpawnCrabs(int crabCount)
    {
        for (int i = 0; i < crabCount; ++i)
        {
            Vector3 pos = new Vector3(transform.position.x + UnityEngine.Random.insideUnitCircle.x, transform.position.y, transform.position.z + UnityEngine.Random.insideUnitCircle.y);
            Locator.ObjectCreator.RequestCreateWithPosition<Creature>("MutantCrab", pos, Quaternion.identity, creature => { }, false);
        }
    }
}

/*
 * Sentinel projectile launched toward a point that bursts on hitting certain layers or after five
 * seconds. Only a copy given an owner through SetOwner is authoritative. That copy adds the
 * SentinelBlob effect to players inside its trigger and removes it when they leave or when the
 * blob bursts. On bursting, it hits each player collider within 2 units through the owner. Copies
 * without an owner only fly and play effects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SentinelBlobScript : MonoBehaviour
{
    public const string effectId = "SentinelBlob";

    private Vector3 StartPos;

    private Rigidbody thisRB;

    public ParticleSystem StartParticle;
    public ParticleSystem DeathParticle;

    [SerializeField]
    private float projSpeed = 11;

    private float cooldown;

    private bool isFlying;
    private bool blobDestroyed;

    private Vector3 target = Vector3.zero;

    private Collider coll;

    List<Actor> effecteds = new List<Actor>();
    Sound sound;
   
    bool isAuthoritative;
    Creature owner;

    void Awake()
    {
        sound = GetComponent<Sound>();
        StartPos = transform.position;
        thisRB = GetComponent<Rigidbody>();
        coll = GetComponent<Collider>();

        StartCoroutine(DestroyBlobAfter());
    }

    public void OnTriggerEnter(Collider collider)
    {
        if (isFlying)
        {
            // These layers burst the blob only while it is flying, which starts with SetTarget.
            if (collider.gameObject.layer == 8 ||
                collider.gameObject.layer == 9 ||
                collider.gameObject.layer == 23 ||
                collider.gameObject.layer == 28)
            {
                BlobDestruction();
            }
        }


        if (isAuthoritative)
        {
            Actor actor = collider.GetComponent<Actor>();

            // Only actors tagged Player are affected and tracked, so OnTriggerExit and
            // BlobDestruction finish the effect only on those.
            if (actor == null || actor.tag != "Player")
                return;

            actor.CmdAddEffect(effectId);
            effecteds.Add(actor);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (isAuthoritative)
        {
            Actor actor = collider.GetComponent<Actor>();

            if (actor == null || !effecteds.Contains(actor))
                return;

            actor.CmdFinishEffect(effectId);
            effecteds.Remove(actor);
        }
    }

    public void SetOwner(Creature owner)
    {
        this.owner = owner;
        isAuthoritative = true;
    }

    private IEnumerator DestroyBlobAfter()
    {
        yield return new WaitForSeconds(5);
        BlobDestruction();
    }

    public void SetTarget(Vector3 target)
    {
        isFlying = true;
        Vector3 P = target;
        // The flat direction to the target sets the yaw. The negated trajectory angle, in degrees,
        // then pitches that direction about the blob's right axis, and the speed is projSpeed.
        float R = CalcTrajectoryAngle(transform.position, target, projSpeed) * Mathf.Rad2Deg;

        Vector3 tempDir = new Vector3((P - transform.position).normalized.x, 0, (P - transform.position).normalized.z);

        transform.rotation = Quaternion.LookRotation(tempDir, Vector3.up);

        Vector3 YawCorrection = Quaternion.AngleAxis(R, transform.right) * tempDir;

        Vector3 dirNormalized = YawCorrection.normalized;

        thisRB.velocity = dirNormalized * projSpeed;
    }

    /// <summary>
    /// Launch-angle formula for a projectile of speed v under gravity g: judge is the discriminant,
    /// and the smaller root gives the flatter arc. Example: with v = 11 and g = 0.01, a point 10
    /// units away on flat ground gives judge = 14641 − 0.01 ≈ 14640.99. Then v² − √judge ≈
    /// 0.0000413 and g × distance = 0.1, so the result is about −0.0004 rad, an almost straight
    /// shot.
    /// </summary>
    float CalcTrajectoryAngle(Vector3 from, Vector3 to, float v, float g = 0.01f) // v = Velocity, g = Gravity
    {
        float sxz = Mathf.Abs((to - from).x); // sx is the distance to traverse on the X
        float absZ = Mathf.Abs((to - from).z); // distance to traverse on the Z
        float sxzT = Mathf.Abs(Mathf.Sqrt((sxz * sxz) + (absZ * absZ))); // horizontal distance to traverse
        float sy = (to - from).y; // sy is the height to traverse
        float v2 = v * v;// squared velocity
        float judge = v2 * v2 - g * (g * sxzT * sxzT + 2 * sy * v2);

        if (judge < 0)
        {
            return 10f;
        }
        else
        {
            float answer = -Mathf.Atan2((v2 - Mathf.Sqrt(judge)), (g * sxzT)); // Looking for smaller trajectory
            return answer;
        }
    }

    private void BlobDestruction()
    {
        // blobDestroyed makes bursting happen only once, even if both a trigger hit and the 5 s
        // timer call it. The object is destroyed 3 s later, leaving the death particles running
        // until then.
        if (!blobDestroyed)
        {
            coll.enabled = false;
            thisRB.velocity = Vector3.zero;
            StartParticle.Stop();
            DeathParticle.Play();

            GetComponent<AudioSource>().PlayWithLog();

            if (isAuthoritative)
            {
                foreach (Actor actor in effecteds)
                {
                    actor.CmdFinishEffect(effectId);
                }

                foreach (Collider collider in Physics.OverlapSphere(transform.position, 2f))
                {
                    if (collider.gameObject.tag == "Player")
                    {
                        IObjectModel player = collider.GetComponent<IObjectModel>();

                        if (player != null)
                        {
                            owner.Hit(player, transform.position);
                        }
                    }
                }
            }


            Destroy(gameObject, 3f);
            blobDestroyed = true;
        }

    }
}

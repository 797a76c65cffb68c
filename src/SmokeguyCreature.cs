/*
 * Smokeguy creature that fights with thrown blobs and melee, and shrinks out of sight on death. A
 * throw happens in two steps. The hunt state calls AuthThrowBlob, which starts the animation and
 * stores the target. An animator event later calls AnimatorThrowBlob, which spawns the owned blob
 * and sends an RPC; VisualThrowBlobRpcHandler then spawns an ownerless copy on the receivers. When
 * the dead-state change arrives, the Death coroutine scales the mesh and particles down.
 */
using System.Collections;
using Transport;
using UnityEngine;
using CreatureFactory = Creature.BaseStateFactory;

[RequireComponent(typeof(BaseHealth))]
[RequireComponent(typeof(AIWalker))]
public class SmokeguyCreature : Creature
{
    public Transform mesh;
    public ParticleSystem death;
    public SentinelBlobScript blobPrefab;
    public Transform throwingHand;
    Vector3 targetPosition;
    public new NetObjects.SmokeguyCreatureControl Control { get { return (NetObjects.SmokeguyCreatureControl)base.Control; } }
    protected override bool HasCustomDeathAnimation { get { return true; } }

    protected override CreatureFactory[] GenerateStateFactories()
    {
        return new CreatureFactory[] { new EscapeStateFactory(this), new FriendlyStateFactory(this), new SmokeguyHuntStateFactory(this), new SmokeguyPatrolStateFactory(this), new IdleStateFactory(this) };
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // RPC handlers
        Identity.RegisterRPCHandler<SentinelVisualEffectRpc>(VisualThrowBlobRpcHandler);
    }
    protected override void AuthDie()
    {
        base.AuthDie();
        Control.AuthSetDeath();
    }

    protected override void HandleDeadChangeEvent(ObjModelDeadChange rpc)
    {
        base.HandleDeadChangeEvent(rpc);
        if(Dead)
            StartCoroutine(Death());
    }

    // Triggered manually
    void AuthThrowBlob(Vector3 target)
    {
        if (!HasAuthority)
            return;
        Control.AuthThrowBlob();
        // The target is stored for AnimatorThrowBlob, which reads it when the animation event
        // fires.
        targetPosition = target;
    }

    // Triggered by animator
    void AnimatorThrowBlob()
    {
        if (!HasAuthority)
            return;
        // With target (10, 0, 5) and a circle offset of (0.3, -0.6), the blob aims at (10.3, 1,
        // 4.4), raised one unit. With no target, the stored position is used as it is.
        Vector2 insideCircle = Random.insideUnitCircle * 1f;
        if (HasTarget) targetPosition = new Vector3(targetPosition.x + insideCircle.x, targetPosition.y + 1, targetPosition.z + insideCircle.y);
        SentinelBlobScript s = Instantiate(blobPrefab, throwingHand.position, Quaternion.identity);
        s.SetOwner(this);
        s.SetTarget(targetPosition);
        // The receiving handler spawns its blob without SetOwner, so only the authority's blob has
        // an owner.
        Identity.SendRpc(new SentinelVisualEffectRpc
        {
            Type = SentinelEffectType.Blob,
            Target = targetPosition
        }, false);
    }

    void VisualThrowBlobRpcHandler(SentinelVisualEffectRpc rpc)
    {
        SentinelBlobScript s = Instantiate(blobPrefab, throwingHand.position, Quaternion.identity);
        s.SetTarget(rpc.Target);
    }

    IEnumerator Death()
    {
        death.Play(true);
        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
        float count = 1f;
        // After ragdollTime the control is deactivated. Mesh and particles then scale from full
        // size to zero over about one second, because count drops by deltaTime each frame.
        yield return new WaitForSeconds(ragdollTime);
        Control.SetActive(false);
        while (count > 0f)
        {
            foreach (ParticleSystem p in particles)
            {
                p.transform.localScale = new Vector3(Mathf.Lerp(0f, 1f, count), Mathf.Lerp(0f, 1f, count), Mathf.Lerp(0f, 1f, count));
            }
            mesh.localScale = new Vector3(Mathf.Lerp(0f, 1f, count), Mathf.Lerp(0f, 1f, count), Mathf.Lerp(0f, 1f, count));
            count -= Time.deltaTime / 1f;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Minimum seconds between blob throws. lastBlobTime starts at 0, so the first throw is allowed
    /// once Time.time exceeds blobCooldown.
    /// </summary>
    public float blobCooldown = 6f;
    float lastBlobTime = 0;


    protected class SmokeguyHuntStateFactory : HuntStateFactory
    {
        private readonly SmokeguyCreature smokeguyCreature;
        protected override BaseState CreateState()
        {
            return new SmokeguyHuntState(smokeguyCreature);
        }
        public SmokeguyHuntStateFactory(SmokeguyCreature creature) : base(creature) { smokeguyCreature = creature; }
    }

    protected class SmokeguyHuntState : HuntState
    {
        private readonly SmokeguyCreature smokeguy;

        public SmokeguyHuntState(SmokeguyCreature smokeguy)  : base(smokeguy)
        {
            this.smokeguy = smokeguy;
        }

        /// <summary>
        /// Each call makes one decision. It throws a blob if attacking is allowed, the cooldown has
        /// passed and ClearToTarget passes with 90. Otherwise it melees when in attack range and
        /// ClearToTarget passes with 30. Beyond attack range, it runs Finding toward the target
        /// when CanFind allows.
        /// </summary>
        public override IEnumerator Updating()
        {
            smokeguy.Sound.CmdPlayAmbient(SoundType.Hunt, 10f);
            smokeguy.AuthSetTarget(smokeguy.ClosestEasyEnemy);

            float distanceToTarget = Vector3.Distance(smokeguy.Position, smokeguy.Target.Position);

            if (smokeguy.canAttack && Time.time - smokeguy.lastBlobTime > smokeguy.blobCooldown && smokeguy.ClearToTarget(distanceToTarget, 90f, true))
            {
                // The time is recorded when the throw is requested, so the cooldown counts from
                // the request, not from the animation event.
                smokeguy.Stop();
                smokeguy.lastBlobTime = Time.time;
                smokeguy.AuthThrowBlob(smokeguy.Target.Position);
            }
            else if (distanceToTarget < smokeguy.attackRange.value)
            {
                if (!smokeguy.canAttack)
                {
                    // wait
                }
                else if (smokeguy.ClearToTarget(distanceToTarget, 30f, true))
                {
                    smokeguy.AuthAttackTarget();
                }
            }
            else
            {
                if (smokeguy.CanFind)
                    yield return smokeguy.Finding(smokeguy.Target);
            }
        }
    }

    protected class SmokeguyPatrolStateFactory : PatrolStateFactory
    {
        private readonly SmokeguyCreature smokeguyCreature;

        public SmokeguyPatrolStateFactory(SmokeguyCreature creature) : base(creature)
        {
            smokeguyCreature = creature;
        }
        protected override BaseState CreateState()
        {
            return new SmokeguyPatrolState(smokeguyCreature);
        }
    }

    protected class SmokeguyPatrolState : PatrolState
    {
        public SmokeguyPatrolState(SmokeguyCreature smokeguy) : base(smokeguy)
        {
        }
        /// <summary>
        /// Fixed patrol range of 30, replacing the base state's value.
        /// </summary>
        protected override float PatrolRange()
        {
            return 30f;
        }
    }
}

/*
 * Mutant creature that picks its behaviour each update from an ordered list of state factories and
 * throws acid blobs while hunting. On the authority, the hunting state calls AuthCreateBlob, which
 * has the control send a skill RPC and fire the throw animation. About 1.5 s later it spawns a
 * networked HubMutantBlob at the arm with a forward velocity. Peers receiving the RPC with
 * CanSeeTarget set play the blob-in-hand animation through the control.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using NetObjects;

public class HubMutantCreature : Creature
{

    [Range(0, 20)]
    [SerializeField] private float force = 8;

    [SerializeField] private Transform Arm;
    private float lastHubMutantSpore;

    public new HubMutantCreatureControl Control { get { return (HubMutantCreatureControl)base.Control; } }

    /// <summary>
    /// Updating takes the first factory whose Applicable returns true, so the order is a priority:
    /// escape wins over friendly, hunting and patrol, and idle comes last.
    /// </summary>
    protected override BaseStateFactory[] GenerateStateFactories()
    {
        return new BaseStateFactory[]
        {
            new EscapeStateFactory(this),
            new FriendlyStateFactory(this),
            new HubMutantHuntingStateFactory(this),
            new PatrolStateFactory(this),
            new IdleStateFactory(this)
        };
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterRPCHandler<Transport.CreatureSkillRpc>(rpc =>
        {
            // Only a CanSeeTarget of true starts the hand animation on the receiving peer.
            if (rpc.CanSeeTarget) { Control.StartBlobAnimation(rpc.CanSeeTarget); }
        });
    }

    protected override IEnumerator Updating()
    {
        while (enabled)
        {
            if (CanRegen) { HealthRegen(); }
            state = StateFactories.First(f => f.Applicable()).GetState();
            yield return state.Updating();
            yield return waitUpdate;
        }
    }

    private void AuthCreateBlob(bool canSeeTarget)
    {
        if (!HasAuthority) { return; }

        Control.AuthStartBlob(canSeeTarget);

        StartCoroutine(AuthCreatingBlobProcess(Target.Position, canSeeTarget));
    }

    private IEnumerator AuthCreatingBlobProcess(Vector3 destination, bool canSeeTarget)
    {
        if (!HasAuthority) { yield break; }

        // The blob is spawned 1.5 s after the animation trigger set by AuthStartBlob.
        yield return new WaitForSeconds(1.5f);

        AuthThrowBlob();

    }

    private void AuthThrowBlob()
    {
       // Blob spawn data: a non-kinematic body at the arm that faces like the creature and moves
       // along its forward at force units per second, 8 by default. The BlobData names this
       // creature as creator and sets ShouldHandleCollision, so the blob's authority handles its
       // first hit.
       byte[] data = NetData.SerializeObject(NetData.BlobData(new NetTransformData()
        {
            Kinematic = false,
            Position = Arm.position,
            Rotation = transform.rotation,
            Velocity = transform.forward * force
        },
        new BlobData()
        {
            Creator = UID,
            ShouldHandleCollision = true

        }));

        Locator.ObjectCreator.RequestCreateWithData("HubMutantBlob", TileTemplate.GetIndex(transform.position).ToCode(), data, identitiy =>
        {          
        
         
        },true);
    }
    protected class HubMutantHuntingStateFactory : HuntStateFactory
    {
        private readonly HubMutantCreature hubMutantCreature;
        public HubMutantHuntingStateFactory(HubMutantCreature creature) : base(creature) { hubMutantCreature = creature; }

        protected override BaseState CreateState()
        {
            return new HubMutantHuntingState(hubMutantCreature);
        }

    }
    protected class HubMutantHuntingState : HuntState
    {
        private float lastHubMutantSpore;

        public HubMutantHuntingState(HubMutantCreature hubMutant) : base(hubMutant)
        {            
            // The spore timer starts when the state is constructed, so a new hunting state waits 8
            // s before its first blob.
            this.lastHubMutantSpore = Time.time;
        }

        public override IEnumerator Updating()
        {
            HubMutantCreature hubMutant = (HubMutantCreature)bcu;
            hubMutant.AuthSetTarget(hubMutant.ClosestEasyEnemy);
            float distance = Vector3.Distance(hubMutant.Position, hubMutant.Target.Position);

            

            // The blob comes first and needs canAttack, 8 s since the last blob, and no blob
            // animation running on the control. Otherwise it melees within attackRange when
            // ClearToTarget passes with 30, and failing that, Finding moves it toward the target.
            if (hubMutant.canAttack && Time.time > this.lastHubMutantSpore + 8 && !hubMutant.Control.AnimRunning)
            {
                hubMutant.Stop();
                this.lastHubMutantSpore = Time.time;
             
                bool canSeeTarget = hubMutant.ClearToTarget(distance, 90, true);
                hubMutant.AuthCreateBlob(canSeeTarget);
                
            }
            else if (distance < hubMutant.attackRange.value)
            {
                if (hubMutant.canAttack && hubMutant.ClearToTarget(distance, 30, true))
                {
                    hubMutant.AuthAttackTarget();
                }
            }
            else if (hubMutant.CanFind)
            {
                yield return hubMutant.Finding(hubMutant.Target);
            }

        }
    }

}

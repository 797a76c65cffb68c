/*
 * Sentinel boss creature whose state machine runs only on the authority and picks, by priority,
 * electric shock, escape, friendly, hunting, patrol or idle. While hunting it chooses between a
 * barrage of five SentinelBlobScript projectiles and summoning a Smokeguy. Each skill is mirrored
 * on other peers: CreatureSkillRpc plays the matching Control animation, and
 * SentinelVisualEffectRpc toggles shock particles or spawns visual-only blobs. SentinelDataHolder
 * keeps the electric-hit flag, which shortens the skill cooldown and enables summoning. It also
 * keeps the UIDs of summoned Smokeguys, which AuthDie kills before spawning a GhoulTerminal.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

using Random = System.Random;

using Object = UnityEngine.Object;

using NetObjects;


public class SentinelCreature : Creature
{
    protected float lastSummonTime;
    private float lastBlob;
    public ParticleSystem groundSlam;
    public Transform RArm;
    public Transform LArm;
    public GameObject SentinelBlob;

 
    private SentinelDataHolder m_DataHolder;
    public new SentinelCreatureControl Control { get { return (SentinelCreatureControl)base.Control; } }

    /// <summary>
    /// Fetched from the same object on first use and then cached.
    /// </summary>
    public SentinelDataHolder DataHolder { get { return m_DataHolder ?? (m_DataHolder = GetComponent<SentinelDataHolder>()); } }

    /// <summary>
    /// ElectricShockStateFactory comes first, so while the shock effect is present it overrides
    /// every other state.
    /// </summary>
    protected override BaseStateFactory[] GenerateStateFactories()
    {
        return new BaseStateFactory[]
        {            
            new ElectricShockStateFactory(this),
            new EscapeStateFactory(this),
            new FriendlyStateFactory(this),
            new SentinelHuntStateFactory(this),
            new PatrolStateFactory(this),
            new IdleStateFactory(this)
        };
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // The flag maps to the skill chosen in the hunting state: true for the blob barrage, false
        // for the summon.
        Identity.RegisterRPCHandler<Transport.CreatureSkillRpc>(rpc =>
        {
            if(rpc.CanSeeTarget)
                Control.SentinelBlob();
            else
                Control.SentinelSummon();

        });

        Identity.RegisterRPCHandler<Transport.SentinelVisualEffectRpc>(rpc =>
        {
            switch(rpc.Type)
            {
                case Transport.SentinelEffectType.Shock:
                    if (rpc.Activate)
                        Control.Electricity.Play();
                    else
                        Control.Electricity.Stop();
                    break;

                case Transport.SentinelEffectType.Blob:
                    // Blobs spawned here get no owner, so they fly and burst without applying
                    // effects or damage.
                    VisualCreateBlob(rpc.Target);
                    break;
            }

        });
    }

    protected override bool HasCustomDeathAnimation { get { return true; } }

    /// <summary>
    /// The state loop runs only on the authority while alive; other peers keep waiting each
    /// waitUpdate and act only through RPCs.
    /// </summary>
    protected override IEnumerator Updating()
    {
        while (enabled)
        {
            if (!Dead && HasAuthority)
            {
                state = StateFactories.First(f => f.Applicable()).GetState();
                yield return state.Updating();
            }

            yield return waitUpdate;
        }
    }

    /// <summary>
    /// The authority plays the sound and particles itself and sends the RPC so other peers turn on
    /// the same particles. AuthEndShock mirrors this with Activate false.
    /// </summary>
    public void AuthStartShock()
    {
        Sound.CmdPlay(SoundType.SentinelShock, 10, false);

        Identity.SendRpc<Transport.SentinelVisualEffectRpc>(new Transport.SentinelVisualEffectRpc()
        {
            Type = Transport.SentinelEffectType.Shock,
            Activate = true
        }, false, Transport.Channel.ReliableFragmentedSequenced);
        Control.Electricity.Play();
        Control.AuthStartShock();
    }

    public void AuthEndShock()
    {
        Control.AuthFinishShock();
        Identity.SendRpc<Transport.SentinelVisualEffectRpc>(new Transport.SentinelVisualEffectRpc()
        {
            Type = Transport.SentinelEffectType.Shock,
            Activate = false
        }, false, Transport.Channel.ReliableFragmentedSequenced);
        Control.Electricity.Stop();
    }

    private void SentinelSkill(bool canSeeTarget)
    {
        if(HasAuthority)
            SendRpc<Transport.CreatureSkillRpc>(new Transport.CreatureSkillRpc()
            {
                CanSeeTarget = canSeeTarget
            });
    }



    private void SummonPhantom()
    {
        StartCoroutine(SummonSmokeguyCoroutine());
    }
    private const string SMOKEGUY_ID = "Smokeguy";

    private IEnumerator SummonSmokeguyCoroutine()
    {
        yield return new WaitForSeconds(0.5f);

        // Each axis uses a separate insideUnitCircle sample times 3, so each offset lies between
        // −3 and 3. The yaw is random from 0 to 360 degrees.
        Vector3 position = new Vector3(this.transform.position.x + UnityEngine.Random.insideUnitCircle.x * 3, this.transform.position.y, this.transform.position.z + UnityEngine.Random.insideUnitCircle.y * 3);

        Locator.ObjectCreator.RequestCreateWithPosition(SMOKEGUY_ID, position, Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up), smoke =>
        {
            // Recording the UID lets AuthDie kill this Smokeguy. A CreatureDelayedDeath component,
            // when present, is set to kill it after 15 s.
            this.DataHolder.AuthAddSmokeguy(smoke.UID);
            var delayedDeath = smoke.GetComponent<CreatureDelayedDeath>();
            if(delayedDeath != null)
                delayedDeath.AuthStartDeathTimer(15f);
          
        },true);
    }

    private class SentinelHuntStateFactory : HuntStateFactory
    {
        private readonly SentinelCreature sentinelCreature;

        public SentinelHuntStateFactory(SentinelCreature creature) : base(creature) { sentinelCreature = creature; }

        protected override BaseState CreateState()
        {
            return new SentinelHuntState(sentinelCreature);
        }
    }
    protected class SentinelHuntState : HuntState
    {
        private Random m_Random;

        public SentinelHuntState(SentinelCreature sentinel) : base(sentinel)
        {
            
        }

        private Random SysRandom { get { return m_Random ?? (m_Random = new Random()); } }

        public override IEnumerator Updating()
        {
            SentinelCreature sentinel = (SentinelCreature)bcu;
            sentinel.AuthSetTarget(sentinel.ClosestEasyEnemy);
            float distance = Vector3.Distance(sentinel.Position, sentinel.Target.Position);

            bool hittedByElectricity = sentinel.DataHolder.HittedByElectricity;

            // An electric hit halves the cooldown from 8 s to 4 s. lastBlob is a creature field,
            // so the cooldown carries across hunting state instances.
            float skillCD = hittedByElectricity ? 4f : 8f;
            

            if (sentinel.canAttack && Time.time > sentinel.lastBlob + skillCD && sentinel.ClearToTarget(distance, 90, true))
            {
                sentinel.Stop();
                sentinel.lastBlob = Time.time;

                // Next(0, 100) returns 0 to 99 and values 50 to 99 pass, so an electrified
                // sentinel picks blobs or summon with equal odds, and an unhit one always throws
                // blobs. Each branch starts the local animation, runs the skill and sends the RPC
                // for other peers.
                if (!hittedByElectricity || SysRandom.Next(0, 100) > 49)
                {
                    sentinel.Control.SentinelBlob();
                    sentinel.AuthThrowBlobs(sentinel.Target.Position);
                    sentinel.SentinelSkill(true);
                }
                else
                {
                    sentinel.Control.SentinelSummon();
                    sentinel.SummonPhantom();
                    sentinel.SentinelSkill(false);
                }

            }
            else if (distance < sentinel.attackRange.value)
            {
                if (sentinel.canAttack && sentinel.ClearToTarget(distance, 30, true))
                {
                    sentinel.AuthAttackTarget();
                }
            }
            else if (sentinel.canAttack && sentinel.canSprint && distance > sentinel.sprintRange.value * 0.8f && distance < sentinel.sprintRange.value * 1.1f && sentinel.ClearToTarget(sentinel.sprintRange.value, 30, false))
            {
                if (!(sentinel.Target is Actor && (sentinel.Target as Actor).Effects.Any(e => e.Id == sentinel.warming)))
                {
                    sentinel.AuthAttack(sentinel.Target.Position, true);
                }
            }
            else if (sentinel.CanFind)
            {
                yield return sentinel.Finding(sentinel.Target);
            }
        }
     }

    private void AuthThrowBlobs(Vector3 destination)
    {
        if (!HasAuthority) { return; }

        StartCoroutine(BlobThrowCoroutine(destination));
    }

    /// <summary>
    /// The five blobs launch 0.75, 0.875, 1.0, 1.125 and 1.25 s after the call.
    /// </summary>
    private IEnumerator BlobThrowCoroutine(Vector3 destination)
    {
        yield return new WaitForSeconds(.75f);

        AuthCreateBlob(destination);

        yield return new WaitForSeconds(0.125f);
        AuthCreateBlob(destination);

        yield return new WaitForSeconds(0.125f);
        AuthCreateBlob(destination);

        yield return new WaitForSeconds(0.125f);
        AuthCreateBlob(destination);

        yield return new WaitForSeconds(0.125f);
        AuthCreateBlob(destination);

        yield return new WaitForEndOfFrame();
    }

    private void AuthCreateBlob(Vector3 destination)
    {
        Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * 3;
        // With a target, each blob aims at a new random point within 3 units of the target on the
        // ground plane and 1 unit above it, replacing destination. Without one, the passed
        // destination stands.
        if (HasTarget)
        {
             destination = new Vector3(Target.Position.x + randomCircle.x, Target.Position.y + 1, Target.Position.z + randomCircle.y);
        }
        
        SentinelBlobScript blob = Instantiate(SentinelBlob, LArm.transform.position, Quaternion.identity).GetComponent<SentinelBlobScript>();
        // SetOwner makes this copy the one that applies effects and damage. The RPC carries the
        // exact point chosen, so the visual copies on other peers fly the same path.
        blob.SetOwner(this);
        blob.SetTarget(destination);

        Identity.SendRpc<Transport.SentinelVisualEffectRpc>(new Transport.SentinelVisualEffectRpc()
        {
            Type = Transport.SentinelEffectType.Blob,
            Target = destination
        }, false, Transport.Channel.ReliableFragmentedSequenced);

      
    }
    private void VisualCreateBlob(Vector3 target)
    {
        SentinelBlobScript blob = Instantiate(SentinelBlob, LArm.transform.position, Quaternion.identity).GetComponent<SentinelBlobScript>();
        blob.SetTarget(target);
    }


    protected override void AuthDie()
    {
        base.AuthDie();

        // Each valid recorded Smokeguy UID is sent an ObjModelDieCmd addressed by its numeric
        // value, so the summons die with the sentinel.
        foreach (KeyValueStorage.UID smoke in DataHolder.Smokeguys)
        {
            if (smoke.IsValid)
            {
                SendCommand<Transport.ObjModelDieCmd>(new Transport.ObjModelDieCmd()
                {
                    Receiver = (uint)smoke
                });
            }
        }

        Control.AuthSentinelDie();

        Locator.ObjectCreator.RequestCreateWithPosition("GhoulTerminal", transform.position, transform.rotation, (i => { }), true);
    }

    private class ElectricShockStateFactory : BaseStateFactory
    {
        public ElectricShockStateFactory(Creature creature) : base(creature) { }

        public override bool Applicable()
        {
            // Applicable exactly while the creature carries the SentinelElectricShock effect.
            return bct.HasEffect("SentinelElectricShock");
        }

        protected override BaseState CreateState()
        {
            return new ElectricShockState(bct);
        }
    }

    private class ElectricShockState : BaseState
    {
        public ElectricShockState(Creature creature) : base("ElectricShock", creature)
        {
            // Constructing the state plays the shocked sound and sets the electric-hit flag that
            // the hunting state reads.
            creature.Sound.CmdPlay(SoundType.SentinelShocked, 10, false);
            (creature as SentinelCreature).DataHolder.AuthSetElectricHit();
        }

        public override bool InBattle()
        {
            return true;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield break;
        }

        public override IEnumerator Updating()
        {
            (bcu as SentinelCreature).AuthStartShock();
            // One WaitForSeconds is reused. The effect is polled every 0.1 s, and the shock
            // visuals end once it is gone.
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            while (bcu.HasEffect("SentinelElectricShock"))
            {

                yield return wait;
            }

            (bcu as SentinelCreature).AuthEndShock();
        }
    }
}

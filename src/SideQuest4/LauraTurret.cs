/*
 * Runs a turret that Laura switches on and off. LauraTurretData replicates the last shot time, the
 * shots left and the target UID through wrappers. On LauraActivateTurretsCmd, the authority
 * targets the first player within 20 units and gives it five shots. OnUpdate fires these as
 * dry-shot sound RPCs, gated at 0.3 s. The turret disables when shots run out, when the target is
 * 15 units away, or when the command switches it off, and disabling broadcasts
 * LauraTurretEmptyCmd. Every peer turns the turret body toward the current target.
 */
using System.Linq;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public sealed class LauraTurretData:NetDataAuto
    {
        public override NetDataType DataType => NetDataType.LauraTurret;
        private readonly System.Collections.Generic.List<IWrapper> m_Wrappers;

        public float LastShot;
        public byte ShotsLeft;
        public UID Target;

        public LauraTurretData()
        {
            // Each wrapper pairs a setter and a getter lambda with the field name, giving the base
            // class access to the three fields.
            m_Wrappers = new System.Collections.Generic.List<IWrapper>
            {
                new FloatWrapper(l=>LastShot=l,()=>LastShot, nameof(LastShot)),
                new ByteWrapper(s=>ShotsLeft=s,()=>ShotsLeft, nameof(ShotsLeft)),
                new UidWrapper(t=>Target=t,()=>Target, nameof(Target))
            };
        }

        protected override System.Collections.Generic.List<IWrapper> GetWrappers()
        {
            return m_Wrappers;
        }
    }

    public class LauraTurret : NetBehaviour<LauraTurretData>
    {
        [SerializeField]
        private Transform m_StartRayPoint;

        [SerializeField]
        private Transform m_EndRayPoint;

        [SerializeField]
        private LayerMask m_LayerMask;

        [SerializeField]
        private GameObject m_TurretBody;

        private Sound m_Sound;
        /// <summary>
        /// Accumulated aiming time, held between 0 and 1, that ramps the rotation lerp.
        /// </summary>
        private float m_LookTime;

        private void Start()
        {
            // A Sound component is added at runtime so shot sounds play from this turret.
            m_Sound = gameObject.AddComponent<Sound>();
        }

        public override void CreateInitialData()
        {
            base.CreateInitialData();
            Subscribe(CustomMsgType.LauraActivateTurretsCmd);
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            Identity.RegisterCommandHandler<LauraActivateTurretsCmd>(ReceiveLauraActivateTurretsCmd);
            Identity.RegisterRPCHandler<LauraTurretShotRpc>(ReceiveLauraTurretShotRpc);
        }

        private void ReceiveLauraTurretShotRpc(LauraTurretShotRpc rpc)
        {
            m_Sound.CmdPlay("TurretDryShot", 20);
        }

        private void ReceiveLauraActivateTurretsCmd(LauraActivateTurretsCmd cmd)
        {
            if (cmd.Active)
            {
                // Takes the first collider in the 20-unit sphere whose object carries a Player
                // component; colliders without one are skipped.
                Player player = Physics.OverlapSphere(gameObject.transform.position, 20).Select(o => o.GetComponent<Player>()).FirstOrDefault(p => p != null);
                if (player != null)
                {
                    Data.Target = player.UID;
                    Data.ShotsLeft = 5;
                    Data.LastShot = StartTimeout();
                    
                    SetDirty();
                }
                else
                {
                    // With no player in range, a turret that had a target disables itself, which
                    // broadcasts empty. A turret without a target broadcasts empty directly.
                    if (Data.Target.IsValid) AuthDisable();
                    else Broadcast(new LauraTurretEmptyCmd());
                }
            }
            else
            {
                AuthDisable();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Aiming runs before the authority check, so each peer computes the rotation locally
            // from the replicated Target.
            TryLookAtTarget();

            if (HasAuthority == false) return;
            if (Data.Target.IsValid == false) return;

            // Shots are gated by AuthCheckTimeout on LastShot with 0.3 s, and AuthShot restarts
            // LastShot after each shot.
            if (Data.ShotsLeft > 0 && AuthCheckTimeout(ref Data.LastShot, 0.3f))
            {
                AuthShot();
            }

            NetBehaviour target = Locator.ObjectCreator.Get(Data.Target);
            // A missing target object skips the distance check, so the turret stays engaged.
            if (target != null && Vector3.Distance(target.transform.position, m_TurretBody.transform.position) >= 15f) AuthDisable();
        }

        private void AuthShot()
        {
            Data.LastShot = StartTimeout();
            Data.ShotsLeft--;
            SetDirty();

            // Starting from five shots, the fifth shot drops ShotsLeft to 0 and disables the
            // turret right after its RPC.
            SendRpc(new LauraTurretShotRpc(),true, Channel.ReliableSequenced, true);
            
            if (Data.ShotsLeft == 0)
            {
                AuthDisable();
            }
        }

        private void AuthDisable()
        {
            // The guard makes disabling repeatable: a turret with no target neither resets nor
            // broadcasts again. This matters when Laura answers LauraTurretEmptyCmd by switching
            // all turrets off.
            if (Data.Target != UID.Invalid)
            {
                Data.Target = UID.Invalid;
                Data.ShotsLeft = 0;

                SetDirty();
                Broadcast(new LauraTurretEmptyCmd());
            }
        }

        private void TryLookAtTarget()
        {
            if (Data.Target.IsValid == false) return;

            NetBehaviour target = Locator.ObjectCreator.Get(Data.Target);
            if (target == null) return;

            var direction = target.transform.position - m_TurretBody.transform.position;
            var look = Quaternion.LookRotation(direction.normalized);

            if (m_LookTime > 1f)
            {
                m_LookTime = 0;
            }
            // The clamp keeps m_LookTime at most 1, so the lerp factor grows from 0 to 0.25 over
            // the first second of aiming. For example, after 0.5 s each frame covers 12.5% of the
            // remaining turn.
            m_LookTime = Mathf.Clamp01(m_LookTime + Time.deltaTime);
            m_TurretBody.transform.rotation = Quaternion.Lerp(m_TurretBody.transform.rotation, look, m_LookTime * 0.25f);
            // Keeps only the yaw, so the body turns horizontally and never tilts.
            m_TurretBody.transform.rotation = Quaternion.Euler(new Vector3(0, m_TurretBody.transform.rotation.eulerAngles.y, 0));
        }
    }
}

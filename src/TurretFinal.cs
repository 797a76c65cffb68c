/*
 * Drives a turret that a player can occupy or that fires on its own. While empty, the authority
 * lets a player take the seat and, when the electronics teleport part is active, aims at and
 * shoots the nearest creature. Shots requested with TurretAttackCmd and AI shots both go through
 * ManualShot. They share the alternating barrel flag and the 0.25 s cooldown in m_LastAttackTime.
 * Bullets are thrown as items owned by the seated player or, if there is none, by the stored
 * sender.
 */
using System.Collections;
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;
using NewNetMsg;

public class TurretFinal : NewTerminal<TurretFinalData>
{
    [SerializeField] private Transform m_PlayerPlace;
    [SerializeField] private Transform m_LeftBulletPoint;
    [SerializeField] private Transform m_RightBulletPoint;
    [SerializeField] private ParticleSystem m_LeftParts;
    [SerializeField] private ParticleSystem m_RightParts;
    [SerializeField] private Light m_LeftLight;
    [SerializeField] private Light m_RightLight;

    [SerializeField] [Header("Guns properties")]
    private float m_BulletSpeed = 12f;
    public Transform PlayerPlace { get { return m_PlayerPlace; } }
    public const float RotateDelta = 2f;
    /// <summary>
    /// A cooldown, not a rate: shots are at least 0.25 s apart, so at most 4 per second.
    /// </summary>
    private const float AttackFrequency = 0.25f;

    /// <summary>
    /// Flipped before each shot; true fires the left barrel and false the right, so shots
    /// alternate.
    /// </summary>
    private bool m_ShotFlag;
    private float m_LastAttackTime;
    private List<Creature> m_Targets = new List<Creature>();
    private Creature m_CurrentTarget;
    private PeriodicUpdater m_FindTargetUpdater;

    public void CmdSetSender(KeyValueStorage.UID player)
    {
        SendCommand(new TurretSetSenderCmd {SenderUID = player});
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Identity.RegisterCommandHandler<TurretAttackCmd>(AttackEvent);
        // The sender stored here becomes the bullet owner whenever no player is seated.
        Identity.RegisterCommandHandler<TurretSetSenderCmd>(cmd =>
        {
            Data.SenderUID = cmd.SenderUID;
            SetDirty("Sender");
        });
    }

    public INewTerminalState EmptyTurretState
    {
        get { return GetStateById("EmptyTurret"); }
    }

    public INewTerminalState OccupiedTurretState
    {
        get { return GetStateById("OccupiedTurret"); }
    }

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
    {
        get
        {
            var emptyTurret = new EmptyTurret(this);
            var occupiedTurret = new OccupiedTurret(this);

            return new Dictionary<string, INewTerminalState>
            {
                {emptyTurret.Id, emptyTurret},
                {occupiedTurret.Id, occupiedTurret}
            };
        }
    }

    private class EmptyTurret : NewTerminalState<TurretFinal>
    {
        public EmptyTurret(TurretFinal terminal) : base(terminal) { }

        public override string Id
        {
            get { return "EmptyTurret"; }
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.gameObject.layer = LayerMask.NameToLayer("Usable");
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.gameObject.layer = LayerMask.NameToLayer("Usable");
        }

        public override void AuthEnterState()
        {
            base.AuthEnterState();
            Data.CurrentUser = KeyValueStorage.UID.Invalid;
            SetDirty("CurrentUser");
        }

        /// <summary>
        /// Refuses if the seat is taken or the sender has no Player. Otherwise puts the player into
        /// turret mode, moves them to PlayerPlace with the turret's rotation, opens the turret
        /// window and records them as CurrentUser.
        /// </summary>
        public override void AuthPerformState(KeyValueStorage.UID sender)
        {
            base.AuthPerformState(sender);
            if (Data.CurrentUser != KeyValueStorage.UID.Invalid)
                return;

            var player = Terminal.Locator.ObjectCreator.Get<Player>(sender);
            if (player == null)
                return;

            player.States.CmdSetTurretState(player.transform.position);
            player.SendCommand(new SetTransformCmd {Position = Terminal.m_PlayerPlace.position, Rotation = Terminal.transform.rotation});
            player.Windows.OpenOrQueueWindow(BrandNewUI.WindowType.Turret, Terminal.UID);
            Terminal.AuthSetState(Terminal.OccupiedTurretState);
            Data.CurrentUser = sender;
            SetDirty("CurrentUser");
        }

        /// <summary>
        /// AI targeting runs only in the empty state, so an occupied turret fires only on command.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            if (!HasAuthority || !Locator.FinalLaboratorySystem.IsTeleportPartActive(TeleportPart.Electronics))
                return;

            Terminal.AISearchClosestTargets();
            Terminal.AIDestroyTargets();
        }
    }

    private class OccupiedTurret : NewTerminalState<TurretFinal>
    {
        public OccupiedTurret(TurretFinal terminal) : base(terminal) { }
        public override string Id
        {
            get { return "OccupiedTurret"; }
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.gameObject.layer = LayerMask.NameToLayer("Default");
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.gameObject.layer = LayerMask.NameToLayer("Default");
        }
    }

    private IEnumerator Blink(Light p_Light)
    {
        p_Light.enabled = true;
        yield return new WaitForSeconds(0.1f);
        p_Light.enabled = false;
    }

    /// <summary>
    /// Commands inside the cooldown are dropped before the flag flips, so a rejected shot does not
    /// change which barrel fires next.
    /// </summary>
    private void AttackEvent(TurretAttackCmd cmd)
    {
        if (Time.time < m_LastAttackTime + AttackFrequency)
            return;

        m_ShotFlag = !m_ShotFlag;
        ManualShot(cmd.AimPoint);
    }

    private void ManualShot(Vector3 hitPoint)
    {
        if (!HasAuthority)
            return;

        // Keeps the turret's horizontal heading and takes only the target's vertical part, then
        // caps the difference to the true direction at 10° in radians (about 0.175). E.g. a target
        // 90° to the side gives a difference of length about 1.41, which is cut to 0.175, so the
        // bullet leaves nearly straight ahead.
        Vector3 CalculateBulletDirection(Vector3 target, Vector3 origin, Vector3 forward)
        {
            var direction = (target - origin).normalized;
            var myDirection = new Vector3(forward.x, direction.y, forward.z).normalized;
            var delta = direction - myDirection;
            const float maxDelta = 10 * Mathf.Deg2Rad;
            if (delta.magnitude > maxDelta)
                delta = delta.normalized * maxDelta;
            return (myDirection + delta).normalized;
        }

        Sound.CmdPlay("TurretShot", 20f);
        m_LastAttackTime = Time.time;

        if (m_ShotFlag)
        {
            var direction = CalculateBulletDirection(hitPoint, m_LeftBulletPoint.position, transform.forward);
            // Speed is m_BulletSpeed along the capped direction.
            ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item("TurretBullet", 1),
                m_LeftBulletPoint.position,
                Quaternion.identity,
                Data.CurrentUser.IsValid ? Data.CurrentUser : Data.SenderUID,
                true, direction * m_BulletSpeed);
            StartCoroutine(Blink(m_LeftLight));
            m_LeftParts.Play();
        }
        else
        {
            var direction = CalculateBulletDirection(hitPoint, m_RightBulletPoint.position, transform.forward);
            ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item("TurretBullet", 1),
                m_RightBulletPoint.position,
                Quaternion.identity,
                Data.CurrentUser.IsValid ? Data.CurrentUser : Data.SenderUID,
                true, direction * m_BulletSpeed);
            StartCoroutine(Blink(m_RightLight));
            m_RightParts.Play();
        }
    }

    /// <summary>
    /// Refreshes the list at most every 0.5 s, then picks the closest living creature. The first
    /// entry seeds the search even if it has since died, and it stays chosen if no living target is
    /// closer.
    /// </summary>
    private void AISearchClosestTargets()
    {
        if (m_FindTargetUpdater == null)
        {
            m_FindTargetUpdater = new PeriodicUpdater(AIFindTargets, 0.5f);
        }
        m_FindTargetUpdater.Update();
        if (m_Targets.Count == 0) return;

        m_CurrentTarget = m_Targets[0];
        var dist = Vector3.Distance(transform.position, m_CurrentTarget.Position);

        foreach (var target in m_Targets)
        {
            if (target.Dead) continue;
            var dist1 = Vector3.Distance(transform.position, target.transform.position);
            if (dist > dist1)
            {
                dist = dist1;
                m_CurrentTarget = target;
            }
        }
    }

    /// <summary>
    /// Keeps colliders within 15 units that carry a living Creature; a creature with several
    /// colliders is added once for each.
    /// </summary>
    private void AIFindTargets()
    {
        m_Targets.Clear();
        foreach (var target in Physics.OverlapSphere(transform.position, 15f))
        {
            if (target == null) continue;
            var charTermComp = target.GetComponent<Creature>();
            if ( charTermComp != null && !charTermComp.Dead )
            {
                m_Targets.Add(charTermComp);
            }
        }
    }

    /// <summary>
    /// Drops a dead target, then waits out the cooldown. atan(dx/dz) only covers −90° to 90°, so
    /// 180° is added when the target is behind on z; e.g. dx = 1 and dz = −1 give −45° + 180° =
    /// 135°. Each call turns at most RotateDelta degrees.
    /// </summary>
    private void AIDestroyTargets()
    {
        if (m_CurrentTarget == null) return;
        if (m_CurrentTarget.Dead)
        {
            m_Targets.Remove(m_CurrentTarget);
            m_CurrentTarget = null;
            return;
        }
        if (Time.time < m_LastAttackTime + AttackFrequency)
            return;

        var yAngle = Mathf.Atan((m_CurrentTarget.transform.position.x - transform.position.x) / (m_CurrentTarget.transform.position.z - transform.position.z)) * Mathf.Rad2Deg;
        if (m_CurrentTarget.transform.position.z < transform.position.z)
        {
            yAngle += 180;
        }

        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(Vector3.up * yAngle),
            RotateDelta);

        // The dot product of the unit vectors is scaled by Rad2Deg (about 57.3), so the test
        // passes when the cosine exceeds about 0.87, roughly within 29° of forward.
        if (Vector3.Dot((m_CurrentTarget.transform.position - transform.position).normalized, transform.forward) *
            Mathf.Rad2Deg > 50)
        {
            m_ShotFlag = !m_ShotFlag;
            ManualShot(m_CurrentTarget.transform.position + Vector3.up * 0.5f);
        }
    }
}

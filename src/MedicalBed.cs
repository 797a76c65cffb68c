/*
 * Lets one player at a time lie in a medical bed. Using the bed while it is non-active makes the
 * authority lay the sender in it: the player enters the medical-bed state at the place transform,
 * the data records patient, rotation and height, and the terminal becomes Active. Using it while
 * Active reverses this, moving the patient beside the bed at the saved height and clearing the
 * data. OnInit and PostDeserialize call LayInBed whenever a patient is recorded, so the particle
 * effect follows the synced data.
 */
using KeyValueStorage;
using UnityEngine;

internal sealed class MedicalBedData : TerminalData
{
    /// <summary>
    /// Invalid when the bed is empty. CanBeUsedBy and the restore in OnInit and PostDeserialize
    /// both rely on IsValid.
    /// </summary>
    public UID Patient;

    public Quaternion PlayerRotation;

    /// <summary>
    /// Stored so LeaveBed can return the player to the height they had before lying down.
    /// </summary>
    public float Yvalue;

    public override NetObjects.NetDataType DataType => NetObjects.NetDataType.MedicalBed;

    public override void Serialize(Transport.NetworkWriter writer)
    {
        base.Serialize(writer);
        // Patient is sent as a packed uint, and Deserialize reads the fields back in the same
        // order.
        writer.WritePackedUInt32((uint)Patient);
        writer.Write(PlayerRotation);
        writer.Write(Yvalue);
    }

    public override void Deserialize(Transport.NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        Patient = (UID)reader.ReadPackedUInt32();
        PlayerRotation = reader.ReadQuaternion();
        Yvalue = reader.ReadSingle();
    }
}
internal class MedicalBed : Terminal<MedicalBedData>
{
    [SerializeField]
    private Transform place;

    private ParticleSystem m_Particle;

    protected override void Start()
    {
        base.Start();
        m_Particle = GetComponentInChildren<ParticleSystem>();
    }

    public override bool CanBeUsedBy(Player sender)
    {
        // The bed can be used when it is free or the sender is already the patient, the sender is
        // not attacking, charging or aiming, is within usableDistance, and CheckWalls returns
        // false.
        bool num = !Data.Patient.IsValid || (uint)Data.Patient == (uint)sender.UID;
        bool flag = sender.Control.InMeleeAttackNow || sender.Control.InStrongAttackCharge || sender.Control.InAiming;
        return num && !flag && Vector3.Distance(sender.transform.position, base.transform.position) < usableDistance && !CheckWalls(sender);
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        if (Data.Patient.IsValid)
        {
            LayInBed(HasAuthority, Data.Patient);
        }
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        if (Data.Patient.IsValid)
        {
            LayInBed(HasAuthority, Data.Patient);
        }
    }

    protected override void AuthPerformNonActive(UID senderUID)
    {
        base.AuthPerformNonActive(senderUID);
        LayInBed(HasAuthority, senderUID);
    }

    protected override void VisualPerformNonActive(UID sender)
    {
        base.VisualPerformActive(sender);
        m_Particle.Play();
    }

    private void LayInBed(bool authority, UID senderUID)
    {
        m_Particle.Play();
        if (!authority)
        {
            return;
        }
        Player player = Locator.ObjectCreator.Get<Player>(senderUID);
        // The player must also be in NormalState and able to move; otherwise no patient is
        // recorded.
        if (!(player == null) && CanBeUsedBy(player) && player.States.CurrentState is PlayerStateController.NormalState && player.Control.CanMove)
        {
            player.States.CmdSetInMedicalBed(place.position, place.rotation);
            Data.Patient = senderUID;
            Data.PlayerRotation = player.transform.rotation;
            Data.Yvalue = player.transform.position.y;
            SetDirty();
            AuthSetState(TerminalState.Active);
            Sound.CmdLoop("MedicalBed", 10f);
        }
    }

    protected override void AuthPerformActive(UID sender)
    {
        base.AuthPerformActive(sender);
        LeaveBed(HasAuthority);
        AuthSetState(TerminalState.NonActive);
    }

    protected override void VisualPerformActive(UID sender)
    {
        base.VisualPerformActive(sender);
        LeaveBed(HasAuthority);
    }

    private void LeaveBed(bool hasAuthority)
    {
        if (hasAuthority)
        {
            Player player = Locator.ObjectCreator.Get<Player>(Data.Patient);
            if (!(player == null))
            {
                player.States.CmdNormal();
                // The exit point lies 1.7 units along the bed's negative right axis, at the stored
                // Yvalue rather than the bed's own height.
                Vector3 vector = base.transform.position - base.transform.right * 1.7f;
                player.transform.position = new Vector3(vector.x, Data.Yvalue, vector.z);
                // Clearing Patient frees the bed for the next CanBeUsedBy check.
                Data.Patient = UID.Invalid;
                Data.PlayerRotation = Quaternion.identity;
                Data.Yvalue = 0f;
                SetDirty();
                Sound.CmdStopLoop();
                Sound.CmdStop();
            }
        }
        // The particle effect stops on every peer, with or without authority.
        m_Particle.Stop();
    }
}

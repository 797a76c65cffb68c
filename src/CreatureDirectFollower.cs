/*
 * Keeps a building-type object following a creature identified by a UID that is stored in its
 * network data. A command sets or clears the target and shows or hides two ropes. Each frame the
 * target reference is resolved again whenever needed. The authority then drives the attached
 * control toward the target, with an intensity that rises with distance.
 */
using Transport;
using NetObjects;
using UnityEngine;

public sealed class CreatureDirectFollowerData : BuildingData
{
    /// <summary>
    /// `UID.Invalid` means "no target"; every consumer checks `IsValid` before using this value.
    /// </summary>
    public KeyValueStorage.UID FollowTargetUID = KeyValueStorage.UID.Invalid;
    public override NetDataType DataType {
        get { return NetDataType.CreatureDirectFollower; }
        }

    /// <summary>
    /// Reads the base fields first and then the packed target UID, matching the write order in
    /// `Serialize`.
    /// </summary>
    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        FollowTargetUID = (KeyValueStorage.UID) reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)FollowTargetUID);
        }
    }

public class CreatureDirectFollower : Building<CreatureDirectFollowerData>
{
    IControl m_FollowerControl;
    /// <summary>
    /// Fetches the `IControl` on first access and caches it.
    /// </summary>
    IControl FollowerControl
    {
        get
        {
            return m_FollowerControl ?? (m_FollowerControl = GetComponent<IControl>());
        }
    }

    [SerializeField]
    private float m_FullSpeedDistance = 4f;
    [SerializeField]
    private float m_FullStopDistance = 2f;

    [SerializeField]
    private FollowerRope m_RightRope;
    [SerializeField]
    private FollowerRope m_LeftRope;

    private Creature m_CreatureToFollowReference;
    private Transform followTransform;
    
    /// <summary>
    /// Returns true when a reference exists but its object is inactive; `Update` treats that as a
    /// reason to resolve the target again.
    /// </summary>
    public bool IsTargetValid
    {
        get
        {
            return m_CreatureToFollowReference != null
                && !m_CreatureToFollowReference.gameObject.activeSelf;
        }
    }

    void UpdateFollowTarget()
    {
        // Resolves the target through the object creator. The rope ends are re-pointed only when a
        // creature was found.
        m_CreatureToFollowReference = Data.FollowTargetUID.IsValid
            ? Locator.ObjectCreator.Get<Creature>(Data.FollowTargetUID)
            : null;
        if (m_CreatureToFollowReference != null)
        {
            followTransform = m_CreatureToFollowReference.transform;
            m_RightRope.SetEndTransform(followTransform);
            m_LeftRope.SetEndTransform(followTransform);
        }

        // Passes 1 as the view variant when a target UID is set and 2 otherwise.
        UpgradeView(Data.Level, (byte)(Data.FollowTargetUID.IsValid ? 1 : 2));
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        // The handler is registered before the command is sent, so a stored target from loaded
        // data goes through `AuthSetFollower` and its ropes are activated.
        Identity.RegisterCommandHandler<SetFollowerTargetCmd>(AuthSetFollower);
        if (Data.FollowTargetUID.IsValid)
        {
            SendCommand(new SetFollowerTargetCmd() {TargetUID = Data.FollowTargetUID});
        }
    }

    private void AuthSetFollower(SetFollowerTargetCmd cmd)
    {
        // Dropping the old reference forces `UpdateFollowTarget` to resolve the new UID.
        m_CreatureToFollowReference = null;
        Data.FollowTargetUID = cmd.TargetUID;
        // Marks the data for synchronisation so other peers receive the new target UID.
        SetDirty();
        if (Data.FollowTargetUID.IsValid)
        {
            m_RightRope.gameObject.SetActive(true);
            m_LeftRope.gameObject.SetActive(true);
        }
        else
        {
            m_RightRope.gameObject.SetActive(false);
            m_LeftRope.gameObject.SetActive(false);
        }

        UpdateFollowTarget();
    }

    protected void Update()
    {
        if(!Data.FollowTargetUID.IsValid)
            return;
        
        // Runs on every peer, so the ropes follow the target even where this object is not moved.
        if (m_CreatureToFollowReference == null || IsTargetValid)
        {
            UpdateFollowTarget();
        }

        if(m_CreatureToFollowReference == null)
            return;
        
        if(!HasAuthority)
            return;

        var direction = m_CreatureToFollowReference.Position - transform.position;

        // Example with the defaults 2 and 4: a distance of 3 gives (3−2)/(4−2) = 0.5, a distance
        // of 1.5 clamps to 0 and a distance of 6 clamps to 1.
        var intense = Mathf.Clamp01((direction.magnitude - m_FullStopDistance) / 
                                         (m_FullSpeedDistance - m_FullStopDistance));

        FollowerControl.AuthMove(direction.normalized, intense);
    }

    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo +
                   "\nFollows: " + m_CreatureToFollowReference +
                   "\nFollower target UID: " + Data.FollowTargetUID +
                   "\n"
                ;
        }
    }
}

/*
 * Publishes a networked object's map entry to the map controller, and only the instance with
 * authority does so. It registers in OnInit, re-sends its data whenever the object has moved far
 * enough, and unregisters while HaveToShow is false or when the identity is removed. Subclasses
 * can change the payload through CreateUpdateData and the visibility through HaveToShow.
 */
using NetObjects;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Behaviour data for MapObject; it carries no fields, so both Serialize and Deserialize leave the
/// stream untouched.
/// </summary>
public class MapObjectBehaviourData : NetData
{
    public override NetDataType DataType { get { return NetDataType.MapObjectBehaviour; } }

    public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
    }

    public override void Serialize(Transport.NetworkWriter writer)
    {
    }
}

[DisallowMultipleComponent]
public class MapObject : NetBehaviour<MapObjectBehaviourData>
{
    [SerializeField]
    private MapObjectViewType m_MapObjectViewType;

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name.
    /// </summary>
    [FormerlySerializedAs("m_ObjectMapId")]
    [SerializeField]
    private MapObjectType m_MapObjectType;

    [SerializeField]
    private MapObjectTileDependencyType m_MapObjectTileDependency = MapObjectTileDependencyType.ShowIfPlayerInBundle;

    /// <summary>
    /// Range only limits the inspector slider; the value is cast to uint when sent.
    /// </summary>
    [FormerlySerializedAs("m_IconRadius")]
    [Range(1,100)]
    [Header("This if physical size for zone type icons")]
    [SerializeField]
    private int m_ZoneRadius = 32;

    [SerializeField]
    private string m_QuestID;
    [SerializeField]
    private string m_QuestStepID;

    public MapObjectViewType MapObjectViewType { get { return m_MapObjectViewType; } }
    public MapObjectType MapObjectType
    {
        get { return m_MapObjectType; }
        protected set { m_MapObjectType = value; }
    }
    public MapObjectTileDependencyType MapObjectTileDependency { get { return m_MapObjectTileDependency; } }
    public int ZoneRadius { get { return m_ZoneRadius; } }
    public string QuestID { get { return m_QuestID; } }
    public string QuestStepID { get { return m_QuestStepID; } }

    /// <summary>
    /// Builds a fresh snapshot of the current state on each call. TileCode is computed from the
    /// tile index of the present position.
    /// </summary>
    protected virtual MapObjectData CreateUpdateData()
    {
        return new MapObjectData()
        {
            UID = UID,
            Type = MapObjectType,
            ViewType = MapObjectViewType,
            TileDependency = MapObjectTileDependency,
            Position = transform.position,
            QuestID = QuestID,
            QuestStepID = QuestStepID,
            ZoneRadius = (uint)ZoneRadius,
            TileCode = TileTemplate.GetIndex(transform.position).ToCode()
        };
    }

    private Vector3 m_LastUpdatedPosition;

    /// <summary>
    /// Non-authority instances only run the base update. Authority instances resend only when the
    /// squared distance from the last sent position exceeds 5, about 2.24 units. For example, a
    /// move of (2, 1, 0) gives exactly 5 and is skipped, while (2, 1.1, 0) gives 5.21 and is sent.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        if (!HasAuthority)
        {
            return;
        }

        if (HaveToShow)
        {
            if ((m_LastUpdatedPosition - transform.position).sqrMagnitude > 5f)
            {
                m_LastUpdatedPosition = transform.position;
                Locator.ObjectCreator.MapController.UpdateOrRegisterMapObeject(CreateUpdateData());
            }
        }
        else if (HasAuthority && Initialized)
        {
            Locator.ObjectCreator.MapController.UnregisterMapObeject(this);
            // An infinite last position makes the next distance check pass at once, so the object
            // is re-registered on the first update after HaveToShow becomes true again.
            m_LastUpdatedPosition = Vector3.one * float.PositiveInfinity;
        }
    }

    /// <summary>
    /// Defaults to true; overriding it to false makes OnUpdate unregister the object.
    /// </summary>
    protected virtual bool HaveToShow { get { return true; } }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        if (hasAuthority && HaveToShow)
        {
            Locator.ObjectCreator.MapController.UpdateOrRegisterMapObeject(CreateUpdateData());
        }

        // Starting the tracking from the current position means the first movement update waits
        // for a real move.
        m_LastUpdatedPosition = transform.position;
        Identity.Removed += Unregister;
    }

    /// <summary>
    /// Unsubscribes itself first so that it runs at most once per subscription.
    /// </summary>
    private void Unregister()
    {
        Identity.Removed -= Unregister;
        if (HasAuthority && Initialized)
        {
            Locator.ObjectCreator.MapController.UnregisterMapObeject(this);
        }
    }
}

/*
 * Defines an empty network payload and the generic base for components that react when a usable is
 * used or focused. The IObjectModel overloads of Perform and PerformWithItem turn the sender into
 * its uid, or UID.Invalid for null, and forward to virtual UID overloads whose default bodies do
 * nothing.
 */
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

public class UsableBehaviourData : NetData
{
    public override NetDataType DataType
    {
        get { return NetDataType.UsableBehaviour; }
    }

    /// <summary>
    /// Serialize writes nothing and Deserialize reads nothing, so this data carries no payload.
    /// </summary>
    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
    }

    public override void Serialize(NetworkWriter writer)
    {
    }
}

public class UsableBehaviour : UsableBehaviour<UsableBehaviourData>
{
}

public class UsableBehaviour<T> : NetBehaviour<T>
    where T : NetData, new()
{
    public virtual void Focus(IObjectModel sender)
    {
    }

    public void Perform(IObjectModel sender)
    {
        // A null sender is passed on as UID.Invalid rather than rejected.
        Perform(sender != null ? sender.uid : UID.Invalid);
    }

    public virtual void Perform(UID sender)
    {
    }

    public void PerformWithItem(IObjectModel sender, Item item)
    {
        PerformWithItem(sender != null ? sender.uid : UID.Invalid, item);
    }

    public virtual void PerformWithItem(UID sender, Item item)
    {
    }
}

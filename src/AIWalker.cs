/*
 * Network data for walker AIs, extending ActorData with the current target's UID, written after
 * the base fields as a packed uint and read back in that order.
 */
using KeyValueStorage;
using NetObjects;
using Transport;


public class AIWalkerData : ActorData
{
    public override NetDataType DataType => NetDataType.AIWalker;

    public UID CurrentTargetUID = UID.Invalid;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WritePackedUInt32((uint)CurrentTargetUID);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        CurrentTargetUID = (UID)reader.ReadPackedUInt32();
    }
}

public abstract class AIWalker : AIWalker<AIWalkerData>
{
}

using KeyValueStorage;

namespace Transport;

/// <summary>
/// Sets the owner of a creature; an invalid UID leaves it without one.
/// </summary>
public class SetCreatureOwnerUidCmd : CmdMsgBase
{
    public UID OwnerUID;

    public override CustomMsgType MsgType => CustomMsgType.SetCreatureOwnerUidCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)OwnerUID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        OwnerUID = (UID)reader.ReadPackedUInt32();
    }
}

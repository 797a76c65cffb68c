/*
 * A command carrying a sender UID for a turret, sent as a packed uint after the base command
 * fields and read back in the same order.
 */
using Transport;

public class TurretSetSenderCmd : CmdMsgBase
{
    public KeyValueStorage.UID SenderUID;

    public override CustomMsgType MsgType => CustomMsgType.TurretSetSenderCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WritePackedUInt32((uint)SenderUID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        SenderUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

using KeyValueStorage;

namespace Transport;

/// <summary>
/// Asks the Broadcaster to add the Subscriber to the receivers of the commands of type
/// SubscribeMsgType, or to remove it.
/// </summary>
public class BroadcasterRegisterCmd : CmdMsgBase
{
    public enum Op : byte
    {
        AddSubscriber,
        RemoveSubscriber
    }

    public UID Subscriber;
    public short SubscribeMsgType;
    public Op Operation;

    public override CustomMsgType MsgType => CustomMsgType.BroadcasterRegisterCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)Subscriber);
        writer.Write(SubscribeMsgType);
        writer.Write((byte)Operation);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Subscriber = (UID)reader.ReadPackedUInt32();
        SubscribeMsgType = reader.ReadInt16();
        Operation = (Op)reader.ReadByte();
    }
}

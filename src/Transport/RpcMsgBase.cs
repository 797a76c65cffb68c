/*
 * Base for every typed RPC, which puts a fixed four-byte Receiver id right after the CustomMsgBase
 * data.
 */
namespace Transport;

public abstract class RpcMsgBase : CustomMsgBase, IAddressedMsg
{
    public uint Receiver;
    public virtual bool RequireReceiver => true;
    uint IAddressedMsg.Receiver => this.Receiver;

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        // Read as a plain UInt32 to match the unpacked Write of Receiver.
        Receiver = reader.ReadUInt32();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Receiver);
    }
}

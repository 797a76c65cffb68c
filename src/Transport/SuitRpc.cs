/*
 * RPC carrying one Active flag, written as a boolean after the base Receiver id and read back in
 * order.
 */
namespace Transport;

public class SuitRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.SuitRpc;

    public bool Active;

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        this.Active = reader.ReadBoolean();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.Active);
    }
}

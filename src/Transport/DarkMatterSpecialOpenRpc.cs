/*
 * RPC carrying one Open flag, appended after the RpcMsgBase Receiver id and read back in the same
 * order.
 */
namespace Transport;

class DarkMatterSpecialOpenRpc : RpcMsgBase
{
    public bool Open;

    public override CustomMsgType MsgType => CustomMsgType.DarkMatterSpecialOpenRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Open);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Open = reader.ReadBoolean();
    }
}

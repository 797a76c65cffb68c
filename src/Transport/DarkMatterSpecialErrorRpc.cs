/*
 * RPC carrying one Error flag, written after the Receiver id that RpcMsgBase puts first and read
 * back in that order.
 */
namespace Transport;

class DarkMatterSpecialErrorRpc : RpcMsgBase
{
    public bool Error;

    public override CustomMsgType MsgType => CustomMsgType.DarkMatterSpecialErrorRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Error);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Error = reader.ReadBoolean();
    }
}

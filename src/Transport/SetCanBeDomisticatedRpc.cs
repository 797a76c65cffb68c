namespace Transport;

/// <summary>
/// RPC carrying a CanBeDomisticated flag, written as one boolean after the base Receiver id and
/// read back in order.
/// </summary>
public class SetCanBeDomisticatedRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.SetCanBeDomisticatedRpcMsg;

    public bool CanBeDomisticated;

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        CanBeDomisticated = reader.ReadBoolean();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(CanBeDomisticated);
    }
}

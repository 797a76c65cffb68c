namespace Transport;

/// <summary>
/// Perform RPC that appends a Successful flag after whatever UsablePerformRpcAbstract writes, so
/// the base fields always come first on the wire.
/// </summary>
public class GardenerPerformRpc : UsablePerformRpcAbstract
{
    public bool Successful;

    public override CustomMsgType MsgType => CustomMsgType.GardenerPerformRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Successful);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Successful = reader.ReadBoolean();
    }
}

namespace Transport;

/// <summary>
/// Moves a known client, proven by its secret, to a new connection.
/// </summary>
public class ReplaceConnectionMsg : CustomMsgBase
{
    public ClientId Id;
    public int Secret;

    public override CustomMsgType MsgType => CustomMsgType.ReplaceConnection;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Id.Value);
        writer.Write(Secret);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Id = new ClientId(reader.ReadByte());
        Secret = reader.ReadInt32();
    }
}

/*
 * Message naming one departed client; the reader takes back a single byte, so Write(Id.Value) must
 * emit exactly one byte for both sides to stay aligned.
 */
namespace Transport;

/// <summary>
/// Tells the clients that a client left.
/// </summary>
public class ClientInfoRemovedMsg : CustomMsgBase
{
    public ClientId Id;

    public override CustomMsgType MsgType => CustomMsgType.ClientInfoRemoved;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Id.Value);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Id = new ClientId(reader.ReadByte());
    }
}

using KeyValueStorage;

namespace Transport;

/// <summary>
/// The host's answer to a handshake: the client's id, its secret and the game info. GameInfo must
/// be set before sending.
/// </summary>
public class HandshakeResponseMsg : CustomMsgBase
{
    public ClientId Id;
    public int Secret;
    public KVSGameInfo GameInfo;

    public override CustomMsgType MsgType => CustomMsgType.HandshakeResponseMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Id.Value);
        writer.Write(Secret);
        GameInfo.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Id = new ClientId(reader.ReadByte());
        Secret = reader.ReadInt32();
        GameInfo = new KVSGameInfo(reader);
    }
}

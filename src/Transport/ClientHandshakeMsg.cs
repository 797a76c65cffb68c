/*
 * Writes a client's handshake as three strings after the base fields and reads them back in the
 * same order.
 */
namespace Transport;

/// <summary>
/// The first message of a client: its player ids and game version.
/// </summary>
public class ClientHandshakeMsg : CustomMsgBase
{
    public string PlayerId;
    public string SecondaryPlayerId;
    public string Version;

    public override CustomMsgType MsgType => CustomMsgType.ClientHandshake;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(PlayerId);
        writer.Write(SecondaryPlayerId);
        writer.Write(Version);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        // The reads must match the write order in Serialize exactly, because strings carry no
        // field names; swapping either side swaps the values.
        PlayerId = reader.ReadString();
        SecondaryPlayerId = reader.ReadString();
        Version = reader.ReadString();
    }
}

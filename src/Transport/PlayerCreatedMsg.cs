namespace Transport;

/// <summary>
/// Tells the clients that the player object UID of the client ClientID was created.
/// </summary>
public class PlayerCreatedMsg : CustomMsgBase
{
    public uint UID;
    public byte ClientID;

    public override CustomMsgType MsgType => CustomMsgType.PlayerCreated;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32(UID);
        writer.Write(ClientID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        UID = reader.ReadPackedUInt32();
        ClientID = reader.ReadByte();
    }
}

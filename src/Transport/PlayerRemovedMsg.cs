using KeyValueStorage;
using Steamworks;

namespace Transport;

/// <summary>
/// Tells the clients that a player left the game.
/// </summary>
public class PlayerRemovedMsg : CustomMsgBase
{
    public UID PlayerUID;
    public CSteamID PlayerSteamID;

    public override CustomMsgType MsgType => CustomMsgType.PlayerRemovedMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)PlayerUID);
        // The 64-bit id travels as a long, which the reader reads back.
        writer.Write((long)PlayerSteamID.m_SteamID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        PlayerUID = (UID)reader.ReadPackedUInt32();
        PlayerSteamID = new CSteamID((ulong)reader.ReadInt64());
    }
}

/*
 * Holds one player's identity, character and client slot, writes and reads it on a network stream
 * in a fixed field order, and can resolve the player's Steam ID from a lobby.
 */
using System.Diagnostics;
using Transport;
using KeyValueStorage;
using Steamworks;

[DebuggerDisplay("PlayerId = {PlayerId}, PlayerCharacter = {PlayerCharacter}")]
public class PlayerInfo {

    public ClientId ClientId;
    public readonly PlayerId PlayerId;
    public readonly UID PlayerUID;
    public readonly PlayerCharacter PlayerCharacter;

    /// <summary>
    /// True only when this player's client slot equals ClientId.HostID, so it depends on ClientId
    /// having been set.
    /// </summary>
    public bool IsHost { get { return ClientId == ClientId.HostID; } }

    /// <summary>
    /// ClientId is not assigned here and keeps its default until a caller sets the public field.
    /// </summary>
    public PlayerInfo(PlayerId playerId, UID uid, PlayerCharacter character) {
        PlayerId = playerId;
        PlayerUID = uid;
        PlayerCharacter = character;
    }

    /// <summary>
    /// Reads string, uint, byte, byte in exactly the order Serialize writes them, so a change to
    /// one method must be mirrored in the other.
    /// </summary>
    public PlayerInfo(NetworkReader reader) {
        PlayerId = (PlayerId) reader.ReadString();
        PlayerUID = (UID) reader.ReadUInt32();
        PlayerCharacter = (PlayerCharacter) reader.ReadByte();
        ClientId = new ClientId(reader.ReadByte());
    }

    public void Serialize(NetworkWriter writer) {
        writer.Write((string) PlayerId);
        writer.Write((uint) PlayerUID);
        writer.Write((byte) PlayerCharacter);
        writer.Write(ClientId.Value);
    }

    /// <summary>
    /// Uses the ID parsed from PlayerId when valid; otherwise it scans lobby members and returns
    /// the first whose persona name equals PlayerId, or CSteamID(0) when none match.
    /// </summary>
    public CSteamID GetSteamID(CSteamID lobbyID) {
        CSteamID id = PlayerId.ToSteamID();
        if (id.IsValid()) {
            return id;
        }
        for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(lobbyID); i++) {
            id = SteamMatchmaking.GetLobbyMemberByIndex(lobbyID, i);
            if (SteamFriends.GetFriendPersonaName(id) == (string) PlayerId) {
                return id;
            }
        }
        return new CSteamID(0);
    }

}

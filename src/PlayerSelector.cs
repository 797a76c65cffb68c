using System.Linq;
using KeyValueStorage;
using Transport;
using UnityEngine;

/// <summary>
/// The server's character selection: each character goes to at most one player, a player's pick
/// is fixed once its player object exists, and the object is created at the world's start
/// position for the player's client.
/// </summary>
public class PlayerSelector
{
    private ServerDirector m_Director;
    private World m_World;

    private KVStoreMaster Store { get { return m_Director.MasterStore; } }

    public void Init(ServerDirector director, World world)
    {
        m_Director = director;
        m_World = world;
    }

    public bool TrySelectCharacter(PlayerId playerId, PlayerCharacter character)
    {
        if (character == PlayerCharacter.None)
            return false;

        CharacterSelectedInfo own;
        if (Store.SelectedCharacters.TryGetValue(playerId, out own) && own.UID.IsValid)
            return false;

        if (Store.SelectedCharacters.Any(s => s.Key != playerId && s.Value.Character == character))
            return false;

        Store.SelectedCharacters[playerId] = new CharacterSelectedInfo(character, UID.Invalid);
        return true;
    }

    /// <summary>
    /// Creates the objects of the client's players that have picked a character, or announces
    /// the objects that already exist.
    /// </summary>
    public void CreatePlayer(ClientInfo info)
    {
        foreach (PlayerId playerId in info.Players)
            CreatePlayer(playerId, info.Id);
    }

    /// <summary>
    /// Gives a connecting player its character. A pick saved under the secondary id moves to the
    /// player id.
    /// </summary>
    public void AssignPlayer(PlayerId playerId, PlayerId secondaryPlayerId)
    {
        CharacterSelectedInfo secondary;
        if (!Store.SelectedCharacters.ContainsKey(playerId) && Store.SelectedCharacters.TryGetValue(secondaryPlayerId, out secondary))
        {
            Store.SelectedCharacters.Remove(secondaryPlayerId);
            Store.SelectedCharacters[playerId] = secondary;
        }

        CreatePlayer(playerId, m_Director.Server.ClientCollection.GetInfoByPlayer(playerId).Id);
    }

    private void CreatePlayer(PlayerId playerId, ClientId clientId)
    {
        CharacterSelectedInfo selected;
        if (!Store.SelectedCharacters.TryGetValue(playerId, out selected))
            return;

        if (!selected.UID.IsValid || !Store.Contains(selected.UID))
        {
            KVObject player = Store.ServerCreatePlayer(m_World.DefaultSpawnPosition(clientId.Value), Quaternion.identity, clientId, selected.Character.ToString());
            selected.UID = player.UID;
        }

        m_Director.CreatedPlayerObject(playerId, selected.UID, selected.Character);
    }
}

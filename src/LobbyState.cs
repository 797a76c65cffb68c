/// <summary>
/// Lobby lifecycle states: NoLobby by default, then creating, joining and InLobby.
/// </summary>
public enum LobbyState
{
	NoLobby,
	CreatingLobby,
	JoiningLobby,
	InLobby
}

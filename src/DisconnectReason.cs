/// <summary>
/// Nine disconnect causes; UserInput is value zero and therefore the default.
/// </summary>
public enum DisconnectReason
{
	UserInput,
	MatchmakingError,
	ConnectionFailure,
	ServerDisconnected,
	ConnectionDropped,
	ConnectionLost,
	InternalUnityError,
	NoConnection,
	KickedByHost
}

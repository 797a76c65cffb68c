/// <summary>
/// Connection lifecycle values returned by IConnection.State: Establishing (default), Connected,
/// Disconnected.
/// </summary>
public enum ConnectionState
{
	Establishing,
	Connected,
	Disconnected
}

/*
 * Connection config with settable message handlers, a maximum connection count and AddChannel.
 */
namespace Transport
{
	public interface IConnectionConfig
	{
		NetworkMessageHandlers MessageHandlers { get; set; }

		int MaxConnections { get; }

		void AddChannel(Channel ch);
	}
}

/*
 * Adds connection-based lookups to the client registry: by connection, or by ClientId either
 * directly or through TryGetConnection.
 */
using System.Collections.Generic;

namespace Transport
{
	public interface IServerClientCollectionReadOnly : IClientCollectionReadOnly
	{
		IEnumerable<NetworkConnection> Connections { get; }

		/// <summary>
		/// Hides the base Clients of ClientInfo, so an implementing class must make one of the two
		/// an explicit implementation.
		/// </summary>
		IEnumerable<ServerClientInfo> Clients { get; }

		ServerClientInfo GetInfoByConnection(NetworkConnection conn);

		NetworkConnection GetConnection(ClientId clientId);

		bool TryGetConnection(ClientId client, out NetworkConnection conn);
	}
}

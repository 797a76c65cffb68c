/*
 * Read-only client registry with add and remove events for clients and players; PlayerRemoved also
 * passes the ClientInfo, while PlayerAdded passes only the PlayerId.
 */
using System;
using System.Collections.Generic;

namespace Transport
{
	public interface IClientCollectionReadOnly
	{
		IEnumerable<ClientInfo> Clients { get; }

		event Action<ClientInfo> ClientAdded;

		event Action<ClientInfo> ClientRemoved;

		event Action<PlayerId> PlayerAdded;

		event Action<PlayerId, ClientInfo> PlayerRemoved;

		ClientInfo GetInfoByPlayer(PlayerId playerId);
	}
}

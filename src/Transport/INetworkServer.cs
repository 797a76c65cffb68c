/*
 * Server contract that exposes connections, drops a single connection, runs Update, and
 * disconnects with a reason while raising Disconnected.
 */
using System;
using System.Collections.Generic;

namespace Transport
{
	public interface INetworkServer
	{
		IEnumerable<NetworkConnection> Connections { get; }

		event Action<DisconnectReason> Disconnected;

		void DropConnection(NetworkConnection conn);

		void Update();

		void Disconnect(DisconnectReason reason);
	}
}

/*
 * Client connection contract: Update, sending on the default or a given channel, disconnecting
 * with a reason, and message stats keyed by short message type.
 */
using System;
using System.Collections.Generic;

namespace Transport
{
	public interface INetworkClient
	{
		Dictionary<short, MessageStat> MessageStats { get; }

		bool IsConnected { get; }

		event Action<DisconnectReason> Disconnected;

		void Update();

		void Disconnect(DisconnectReason reason);

		bool Send(short msgType, MessageBase msg);

		bool SendByChannel(short msgType, MessageBase msg, Channel channel);

		string GetConnectionInfo();

		void AllowConnectionReplacement();
	}
}

/*
 * Connection contract with an integer id, a state, byte sending, disconnecting, and receive and
 * disconnect events.
 */
using System;

public interface IConnection
{
	int Id { get; }

	ConnectionState State { get; }

	void Disconnect();

	void Send(byte[] buffer);

	event Action<byte[]> OnReceive;

	event Action<IConnection> OnDisconnect;
}

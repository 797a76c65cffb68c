/*
 * Instance contract over UnityEngine.Networking host and connection calls; Connect,
 * ReceiveFromHost, Disconnect and Send report errors through an out byte.
 */
using UnityEngine.Networking;

public interface INetworkTransport
{
	void Init();

	int AddHost(HostTopology topology, int port);

	int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error);

	/// <summary>
	/// Fills buffer up to bufferSize and reports the count in receivedSize; the returned
	/// NetworkEventType tells what arrived.
	/// </summary>
	NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error);

	bool Disconnect(int hostId, int connectionId, out byte error);

	bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int bufferSize, out byte error);

	bool RemoveHost(int hostId);
}

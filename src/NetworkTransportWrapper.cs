/*
 * Implements INetworkTransport by passing each call unchanged to Unity's static NetworkTransport,
 * so code written against the interface uses the real transport. Arguments, return values and out
 * error codes are those of the static API.
 */
using UnityEngine.Networking;

class NetworkTransportWrapper : INetworkTransport
{
    public int AddHost(HostTopology topology, int port)
    {
        return NetworkTransport.AddHost(topology, port);
    }

    public int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
    {
        return NetworkTransport.Connect(hostId, address, port, exceptionConnectionId, out error);
    }

    public bool Disconnect(int hostId, int connectionId, out byte error)
    {
        return NetworkTransport.Disconnect(hostId, connectionId, out error);
    }

    public void Init()
    {
        NetworkTransport.Init();
    }

    /// <summary>
    /// The caller owns the buffer; receivedSize reports how many of its bytes were filled, and
    /// error carries the transport's error code.
    /// </summary>
    public NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
    {
        return NetworkTransport.ReceiveFromHost(hostId, out connectionId, out channelId, buffer, bufferSize, out receivedSize, out error);
    }

    public bool RemoveHost(int hostId)
    {
        return NetworkTransport.RemoveHost(hostId);
    }

    public bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int bufferSize, out byte error)
    {
        return NetworkTransport.Send(hostId, connectionId, channelId, buffer, bufferSize, out error);
    }
}

using System;
using UnityEngine.Networking;

namespace Transport
{
    /// <summary>
    /// Base of the clients and servers over NetworkTransport hosts: receiving from a host and
    /// telling listeners that the session ended and why.
    /// </summary>
    public abstract class NetworkHost
    {
        public event Action<DisconnectReason> Disconnected = reason => { };

        /// <summary>
        /// Subclasses tear down their hosts and connections first, then call this to raise
        /// Disconnected.
        /// </summary>
        public virtual void Disconnect(DisconnectReason reason)
        {
            Disconnected(reason);
        }

        protected NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            return NetworkTransport.ReceiveFromHost(hostId, out connectionId, out channelId, buffer, bufferSize, out receivedSize, out error);
        }
    }
}

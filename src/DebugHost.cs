/*
 * Wraps one transport host that has a single reliable sequenced channel, and tracks its
 * connections by id. Both an outgoing Connect and an incoming ConnectEvent go through
 * AddConnection. AddConnection subscribes RemoveConnection to the connection's OnDisconnect, so a
 * closed or dropped connection takes itself out of the dictionary. Receive must be polled: each
 * call reads one event and routes it to the matching Connection, which becomes Connected only when
 * a ConnectEvent arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class DebugHost : IDisposable {
    public readonly int channelId;
    public readonly int hostId;
    public readonly int port;
    private readonly INetworkTransport transport;
    private bool disposedValue;

    private Dictionary<int, Connection> connections = new Dictionary<int, Connection>();

    /// <summary>
    /// Raised only for ids first seen in a ConnectEvent, not for connections opened with Connect.
    /// </summary>
    public event Action<IConnection> OnIncomingConnection = delegate {};

    /// <summary>
    /// connections is the most peers the topology accepts. A host id of -1 from AddHost means no
    /// host was created, so the constructor throws rather than keep an unusable id.
    /// </summary>
    public DebugHost(INetworkTransport transport, int port, int connections) {
        this.transport = transport;
        this.port = port;

        this.transport.Init();
        var config = new ConnectionConfig();
        this.channelId = config.AddChannel(QosType.ReliableSequenced);
        var topology = new HostTopology(config, connections);
        this.hostId = this.transport.AddHost(topology, port);

        if (this.hostId == -1) {
            throw new InvalidOperationException($"Couldn't add host");
        }
    }

    /// <summary>
    /// A lazy view over the live dictionary; callers that may disconnect while iterating should
    /// copy it first.
    /// </summary>
    public IEnumerable<IConnection> Connections { get { return connections.Values.Cast<IConnection>(); } }

    /// <summary>
    /// Returns the connection before the transport reports it connected; Send works only after
    /// Receive handles the ConnectEvent for this id.
    /// </summary>
    public IConnection Connect(int port, string address) {
        byte error;
        var connectionId = transport.Connect(hostId, address, port, 0, out error);
        var networkError = (NetworkError)error;
        if (networkError != NetworkError.Ok) {
            throw new InvalidOperationException($"Couldn't connect, error {networkError}");
        }

        return AddConnection(connectionId);
    }

    /// <summary>
    /// Replacing an entry would leave the old Connection subscribed, and its later OnDisconnect
    /// would remove the new entry under the same id.
    /// </summary>
    private IConnection AddConnection(int connectionId) {
        // Protect ourselves from overriding
        if (connections.ContainsKey(connectionId)) {
            throw new InvalidOperationException($"Duplicate connection: {connectionId}");
        }

        var connection = new Connection(transport, hostId, connectionId, channelId);
        connection.OnDisconnect += RemoveConnection;

        connections[connectionId] = connection;
        return connection;
    }

    /// <summary>
    /// Ids not in the dictionary are ignored, so repeated disconnect notifications for one
    /// connection are harmless.
    /// </summary>
    private void RemoveConnection(IConnection connection) {
        if (!connections.ContainsKey(connection.Id)) {
            return;
        }

        connections[connection.Id].OnDisconnect -= RemoveConnection;
        connections.Remove(connection.Id);
    }

    /// <summary>
    /// The size doubles before the first read, so reads start at 2048 bytes and retry at 4096, 8192
    /// and so on while the message is too long. Retrying stops at 1048576, and any error still left
    /// then reaches the throw below.
    /// </summary>
    public void Receive() {
        var bufferSize = 1024;
        byte[] buffer;
        int connectionId;
        int receivedChannelId;
        int receivedSize;
        NetworkEventType networkEvent;
        NetworkError networkError;
        do {
            bufferSize *= 2;
            buffer = new byte[bufferSize];

            networkEvent = transport.ReceiveFromHost(hostId, out connectionId, out receivedChannelId, buffer, bufferSize, out receivedSize, out byte error);
            networkError = (NetworkError)error;
        } while (networkError == NetworkError.MessageToLong && bufferSize < 1024 * 1024);

        if (networkError != NetworkError.Ok) {
            throw new InvalidOperationException($"Error receiving data {networkError}");
        }

        // An outgoing connection is already in the dictionary from Connect, so only HandleConnect
        // runs. An unknown id is an incoming peer, which is added and announced first.
        switch (networkEvent) {
            case NetworkEventType.ConnectEvent:
                // Connection established, invoke event
                if (!connections.ContainsKey(connectionId)) {
                    OnIncomingConnection(AddConnection(connectionId));
                }

                connections[connectionId].HandleConnect();
                break;
            case NetworkEventType.DisconnectEvent:
                // Connection dropped
                if (!connections.ContainsKey(connectionId)) {
                    break;
                }

                // HandleDisconnect raises OnDisconnect, which runs RemoveConnection and drops the
                // entry.
                connections[connectionId].HandleDisconnect();
                break;
            case NetworkEventType.DataEvent:
                // Received data, pass on
                if (!connections.ContainsKey(connectionId)) {
                    break;
                }

                connections[connectionId].HandleReceiveEvent(buffer, bufferSize, receivedSize);
                break;
            case NetworkEventType.Nothing:
                break;
            default:
                Debug.Log($"Received {networkEvent} hostId {hostId} connectionId {connectionId} channelId {receivedChannelId} receivedSize {receivedSize} error {networkError}");
                break;
        }
    }

    /// <summary>
    /// disposedValue makes the host removal happen once, whether it is reached from Dispose or from
    /// the finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (!disposedValue) {
            transport.RemoveHost(hostId);
            disposedValue = true;
        }
    }

    ~DebugHost() {
        Dispose(false);
    }

    public void Dispose() {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    private class Connection : IConnection {
        private readonly int channelId;
        private readonly int connectionId;
        private readonly int hostId;
        private readonly INetworkTransport transport;

        public int Id { get { return connectionId; } }

        public event Action<IConnection> OnDisconnect = delegate {};

        public event Action<byte[]> OnReceive = delegate {};

        public ConnectionState State { get; private set; }

        public Connection(INetworkTransport transport, int hostId, int connectionId, int channelId) {
            this.transport = transport;
            this.hostId = hostId;
            this.connectionId = connectionId;
            this.channelId = channelId;
        }

        /// <summary>
        /// After the transport disconnects, this takes the same path as a remote drop, so the host
        /// forgets the id at once and a later DisconnectEvent for it finds no entry.
        /// </summary>
        public void Disconnect() {
            if (State != ConnectionState.Connected) {
                return;
            }

            transport.Disconnect(hostId, connectionId, out var error);
            var networkError = (NetworkError)error;
            if (networkError != NetworkError.Ok) {
                throw new InvalidOperationException($"Couldn't close connection, error {networkError}");
            }

            HandleDisconnect();
        }

        public void Send(byte[] bytes) {
            if (State != ConnectionState.Connected) {
                throw new InvalidOperationException("Can't send unless connected");
            }

            transport.Send(hostId, connectionId, channelId, bytes, bytes.Length, out var error);
            var networkError = (NetworkError)error;
            if (networkError != NetworkError.Ok) {
                throw new InvalidOperationException($"Sending error: {networkError}");
            }
        }

        /// <summary>
        /// Only receivedSize bytes are copied into a new array, so listeners get the message alone,
        /// separate from the receive buffer.
        /// </summary>
        public void HandleReceiveEvent(byte[] buffer, int bufferSize, int receivedSize) {
            var data = new byte[receivedSize];
            Array.Copy(buffer, data, receivedSize);

            OnReceive(data);
        }

        public void HandleConnect() {
            State = ConnectionState.Connected;
        }

        public void HandleDisconnect() {
            State = ConnectionState.Disconnected;
            OnDisconnect(this);
        }
    }
}

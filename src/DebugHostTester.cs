/*
 * An immediate-mode debug panel that starts DebugHost instances from a typed port and connection
 * count. For each host it lists the connections with disconnect and send controls, opens outgoing
 * connections, and polls or disposes the host. The text typed for each host and each connection is
 * kept in dictionaries keyed by host id and connection id, so it persists between OnGUI calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class DebugHostTester : MonoBehaviour {
    [SerializeField]
    Rect m_Area;

    List<DebugHost> hosts = new List<DebugHost>();

    private bool receiveUpdate;

    string inputPort = "8888";
    string connections = "10";

    Dictionary<int, string> hostPorts = new Dictionary<int, string>();
    Dictionary<int, string> hostAddresses = new Dictionary<int, string>();

    Dictionary<int, Dictionary<int, string>> connectionSends = new Dictionary<int, Dictionary<int, string>>();

    /// <summary>
    /// Each Receive handles at most one transport event, so polling every frame drains one event
    /// per host per frame.
    /// </summary>
    private void Update() {
        if (receiveUpdate) {
            foreach (var host in hosts) {
                host.Receive();
            }
        }
    }

    void OnGUI() {
        GUILayout.BeginArea(m_Area);

        receiveUpdate = GUILayout.Toggle(receiveUpdate, "Receive on update");

        GUILayout.BeginHorizontal();
        {
            GUILayout.Label("Port");
            inputPort = GUILayout.TextField(inputPort);
            GUILayout.Label("Connections");
            connections = GUILayout.TextField(connections);

            if (GUILayout.Button("Start host")) {
                // Both fields must hold integer text for int.Parse, and the DebugHost constructor
                // throws if the transport cannot add the host.
                int p = int.Parse(inputPort);
                int c = int.Parse(connections);
                hosts.Add(new DebugHost(new NetworkTransportWrapper(), p, c));
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.Label($"Hosts: {hosts.Count}");
        // The loops iterate over copies because Stop host removes from hosts and Disconnect
        // removes the connection from its host during the loop.
        foreach (var host in hosts.ToList()) {
            GUILayout.Label($"Channel id {host.channelId} host id {host.hostId} port {host.port}");

            foreach (var connection in host.Connections.ToList()) {
                GUILayout.BeginHorizontal();
                GUILayout.Label($"Connection id {connection.Id} state {connection.State}");
                if (GUILayout.Button("Disconnect")) {
                    connection.Disconnect();
                }

                // setup
                if (!connectionSends.ContainsKey(host.hostId)) {
                    connectionSends[host.hostId] = new Dictionary<int, string>();
                }

                if (!connectionSends[host.hostId].ContainsKey(connection.Id)) {
                    connectionSends[host.hostId][connection.Id] = "example";
                }

                // user interaction
                connectionSends[host.hostId][connection.Id] = GUILayout.TextField(connectionSends[host.hostId][connection.Id]);
                if (GUILayout.Button("Send")) {
                    connection.Send(System.Text.Encoding.UTF8.GetBytes(connectionSends[host.hostId][connection.Id]));
                }

                GUILayout.EndHorizontal();
            }

            GUILayout.BeginHorizontal();

            // port setup
            if (!hostPorts.ContainsKey(host.hostId)) {
                hostPorts[host.hostId] = "8888";
            }

            GUILayout.Label("Port");
            hostPorts[host.hostId] = GUILayout.TextField(hostPorts[host.hostId]);

            // address setup
            if (!hostAddresses.ContainsKey(host.hostId)) {
                hostAddresses[host.hostId] = "127.0.0.1";
            }

            GUILayout.Label("Address");
            hostAddresses[host.hostId] = GUILayout.TextField(hostAddresses[host.hostId]);
            // interaction
            if (GUILayout.Button("Open connection")) {
                int targetPort = int.Parse(hostPorts[host.hostId]);
                string targetAddress = hostAddresses[host.hostId];
                host.Connect(targetPort, targetAddress);
            }

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Receive")) {
                host.Receive();
            }
            if (GUILayout.Button("Stop host")) {
                host.Dispose();
                hosts.Remove(host);
            }

            GUILayout.EndHorizontal();
        }

        GUILayout.EndArea();
    }
}

/*
 * NetworkManager that keeps the default client and server connection handling by calling the base
 * method first in each override, then logs a warning naming the callback that fired.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CustomNetworkManager : NetworkManager
{
    public override void OnStartClient(NetworkClient client)
    {
        base.OnStartClient(client);
        Debug.LogWarning("OnStartClient");
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
        Debug.LogWarning("OnClientConnect");
    }

    public override void OnServerConnect(NetworkConnection conn)
    {
        base.OnServerConnect(conn);
        Debug.LogWarning("OnServerConnect");

    }

    public override void OnServerReady(NetworkConnection conn)
    {
        base.OnServerReady(conn);
        Debug.LogWarning("OnServerReady");
    }

}

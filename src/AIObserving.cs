/*
 * Networked component that finds the Creature and NetworkIdentity on its own object at Start,
 * exposes the Creature and a list of network instance ids, and lets SetEnables record the local
 * client's first player controller view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AIObserving : NetworkBehaviour
{
    private Creature aiBase;
    private NetworkIdentity netIdentity;

    public string owner;

    private bool haveOwner;
    private NetworkIdentity localPlayerId;
    private List<NetworkInstanceId> _pretendents;

    public Creature AiBase
    {
        get { return aiBase; }
    }

    public List<NetworkInstanceId> Pretendents
    {
        // Creates the list on first read, so callers always get a list, even after null was
        // assigned.
        get
        {
            if (_pretendents == null)
            {
                _pretendents = new List<NetworkInstanceId>();
            }
            return _pretendents;
        }
        set { _pretendents = value; }
    }

    private void Start()
    {
        aiBase = GetComponent<Creature>();
        netIdentity = GetComponent<NetworkIdentity>();
    }

    public void SetEnables(bool state)
    {
        // Reads index 0 only when the connection has a player controller; otherwise localPlayerId
        // keeps its earlier value.
        if (NetworkManager.singleton.client.connection.playerControllers.Count > 0)
        {
            localPlayerId = NetworkManager.singleton.client.connection.playerControllers[0].unetView;
        }
    }
}

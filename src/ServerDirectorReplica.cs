/*
 * Exposes the player list and ping table held in the behaviour's Data, sends one command to every
 * listed player, and finds a player by UID.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using NetObjects;
using Transport;
using UnityEngine;

[RequireComponent(typeof(NetIdentity))]
public class ServerDirectorReplica 
    : NetBehaviour<ServerDirectorData>
{
    public List<PlayerInfo> PlayerInfos => Data.PlayerInfos;
    public Dictionary<ClientId, float> Pings => Data.Pings;

    public void BroadcastPlayerCmd<T>([NotNull] T cmd) where T : CmdMsgBase
    {
        foreach (PlayerInfo info in PlayerInfos)
        {
            // The same cmd object is reused: Receiver is overwritten for each player before
            // sending, so after the loop it holds the last player's UID.
            cmd.Receiver = (uint) info.PlayerUID;
            SendCommand(cmd);
        }
    }

    [CanBeNull]
    public PlayerInfo GetByUID(KeyValueStorage.UID uid)
    {
        // Linear scan that returns the first PlayerInfo with a matching UID, or null when none
        // matches or the list is empty.
        for (int i = 0; i < PlayerInfos.Count; i++)
        {
            if (PlayerInfos[i].PlayerUID == uid)
            {
                return PlayerInfos[i];
            }
        }

        return null;
    }
}

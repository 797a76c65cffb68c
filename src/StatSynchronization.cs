/*
 * Obsolete NetworkBehaviour set to network channel 2, both by attribute and override.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Obsolete]
[NetworkSettings(channel = 2)]
public class StatSynchronization : NetworkBehaviour
{
    public override int GetNetworkChannel()
    {
        return 2;
    }
}

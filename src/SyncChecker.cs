/*
 * Obsolete NetworkBehaviour with no members of its own.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Obsolete]
public class SyncChecker : NetworkBehaviour
{
}

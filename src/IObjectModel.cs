/*
 * Declares what combat and stat code needs from a networked object with health: its identity, its
 * position, its health stats, its death and attack flags, and commands for sound, damage, death
 * and removal. ObjectModel<T> implements it by turning hits and deaths into network commands and
 * RPCs.
 */
using System;
using Transport;
using KeyValueStorage;
using UnityEngine;
using Object = UnityEngine.Object;

[Obsolete("Owner system is outdated")]
public interface IObjectModel : IStatHolder, NetObjects.INetBahaviour
{
    KeyValueStorage.UID uid { get; }

    [Obsolete("Owner system is outdated")]
    string id { get; }

    string name { get; }

    UnityEngine.Transform transform { get; }

    [Obsolete]
    Vector3 position { get; }

    Vector3 Position { get; }

    Stat Health { get; }

    bool HitMissed { get; }

    Stat HealthMax { get; }

    float healthPercent { get; }

    bool HasAuthority { get; }

    bool Dead { get; }

    bool Attackable { get; }

    bool CanReceiveCriticalHit { get; }

    bool IsLayer(string layerName);

    T GetComponent<T>();

    Sound Sound { get; }

    void CmdPlaySound(SoundType soundType);

    void Remove();

    void CommandDie();

    void CmdGetHit(KeyValueStorage.UID attacker, Vector3 point, float damage, bool isCrit = false);

    /// <summary>
    /// The caller reads the receiver's HitMissed and CanReceiveCriticalHit when it builds the hit,
    /// so they are fixed at send time.
    /// </summary>
    void Hit(IObjectModel reciever, Vector3 point, bool applyEffects = true, bool strong = false, bool initiateOwnEffect = true);
}

/*
 * Drives daily respawning for one map tile. While this peer has authority it listens for new days:
 * each day it re-creates missing template objects with their per-id chance, and every
 * respawnInterval days it rolls each queued dead creature id for a return at a random creature
 * spawn point. RespawnData is the asset holding the interval and the probabilities. RespawnerData
 * is the networked state (countdown, dead ids, registered creature UIDs) that the authority edits
 * and marks dirty. Respawned creatures come back through AuthRegisterCreature, and both passes
 * spread their create requests over frames with coroutines.
 */
using KeyValueStorage;
using NetObjects;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;

[System.Serializable]
public class RespawnProb {
    public string id;
    [Range(0, 1)]
    public float probability;
}

[CreateAssetMenu(fileName = "RespawnData", menuName = "Data/Respawn data")]
public class RespawnData : ScriptableObject {
    public static RespawnData Instance {
        get {
            return _instance;
        }
        set {
            _instance = value;
        }
    }
    private static RespawnData _instance;
    private const string SYSTEM_PATH = "Assets/Data/RespawnData.asset";

    [Tooltip("Measured in days")]
    public int respawnInterval = 3;
    [Range(0,1)]
    public float defaultCreatureRespawnProbability = 0.3f;
    public float creatureRespawnDistanceThreshold = 30f;
    [SerializeField]
    private List<RespawnProb> probabilities;
    /// <summary>
    /// Daily chance for a tile object: the first entry with a matching id wins, and an unlisted id
    /// gets 0, so RespawnObjects never re-creates it.
    /// </summary>
    public float GetDailyProbability(string id) {
        var tmp = probabilities.FirstOrDefault(p => p.id == id);
        if (tmp != null) {
            return tmp.probability;
        }
        return 0;
    }

    /// <summary>
    /// Same lookup for creatures, but an unlisted id falls back to
    /// defaultCreatureRespawnProbability (0.3 unless changed) instead of 0.
    /// </summary>
    public float GetCreatureRespawnProbability(string id) {
        var tmp = probabilities.FirstOrDefault(x => x.id == id);
        if (tmp != null) {
            return tmp.probability;
        }
        return defaultCreatureRespawnProbability;
    }
}

/// <summary>
/// Serialize writes the countdown, the dead id list and the registered UIDs in that order, and
/// Deserialize reads them back in that same order, so the two must change together.
/// </summary>
public class RespawnerData : NetData {
    public int DaysUntilCreatureRespawn;
    /// <summary>
    /// A list, so a creature id queued twice is rolled twice in the creature pass.
    /// </summary>
    public List<string> DeadCreatures = new List<string>();
    /// <summary>
    /// A hash set, so registering the same UID twice keeps one entry; UIDs are written as uint.
    /// </summary>
    public HashSet<UID> RegistredCreatures = new HashSet<UID>();
    public override NetDataType DataType => NetDataType.Respawner;

    public override void Serialize(NetworkWriter writer) {
        writer.Write(DaysUntilCreatureRespawn);
        NetData.SerializeList(writer, DeadCreatures, (w, c) => w.Write(c));
        NetData.SerializeList(writer, RegistredCreatures.ToList(), (w, c) => w.Write((uint)c));
    }
    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion) {
        Debug.Log("Deserializing Respawner");

        DaysUntilCreatureRespawn = reader.ReadInt32();
        DeadCreatures = DeserializeList(reader, r => r.ReadString()).ToList();
        RegistredCreatures = new HashSet<UID>(DeserializeList(reader, r => (UID)r.ReadUInt32()));
    }
}

[RequireComponent(typeof(TileTemplate))]
public class Respawner : NetBehaviour<RespawnerData>
{

    [SerializeField]
    private int tilesPerFrame = 20;
    [SerializeField]
    private int creaturesPerFrame = 20;


    private TileTemplate m_TileTemplate;
    private TileTemplate TileTemplate => m_TileTemplate ?? (m_TileTemplate = GetComponent<TileTemplate>());

    [SerializeField]
    private RespawnData m_Data;

    /// <summary>
    /// Only the authority handles new days; losing authority removes the handler again.
    /// </summary>
    public override void OnAuthority(bool hasAuthority) {
        base.OnAuthority(hasAuthority);
        if (hasAuthority) {
            Locator.DayNightControl.DayCounted += AuthDailyRespawn;
        }
        else {
            Locator.DayNightControl.DayCounted -= AuthDailyRespawn;
        }
    }

    public override void CreateInitialData() {
        base.CreateInitialData();
        // The countdown starts at the full interval.
        Data.DaysUntilCreatureRespawn = m_Data.respawnInterval;
    }

    private void AuthDailyRespawn(int day) {
        if (!HasAuthority)
            return;
        StartCoroutine(RespawnObjects());
        // Example with respawnInterval 3: the first two days leave 2 and 1, the third reaches 0,
        // resets to 3 and runs the creature pass, so creatures return every third day while
        // objects are tried daily.
        Data.DaysUntilCreatureRespawn--;

        if (Data.DaysUntilCreatureRespawn == 0) {
            Data.DaysUntilCreatureRespawn = m_Data.respawnInterval;
            StartCoroutine(RespawnCreatures());
        }
    }

    public void AuthRegisterCreature(UID creatureUID) {
        if (!HasAuthority)
            return;

        Data.RegistredCreatures.Add(creatureUID);
        SetDirty();
    }

    public void AuthQueueForRespawn(string creatureId, UID creatureUID) {
        if (!HasAuthority)
            return;

        // Only the id string is queued; RespawnCreatures re-creates the creature from it.
        Data.DeadCreatures.Add(creatureId);
        SetDirty();
    }

    /// <summary>
    /// Every object of the tile's template that no longer stands at its place (same prefab id
    /// within a metre) comes back with its daily probability.
    /// </summary>
    private IEnumerator RespawnObjects() {
        ushort tileCode = TileTemplate.Index.ToCode();
        var transformData = new NetTransformData();
        var standing = new List<KeyValuePair<string, Vector3>>();
        // The store is filtered to this tile and copied with ToList before the loop decodes any
        // entries.
        foreach (IKVObjectSlave obj in LocalClient.Store.Where(o => o.TileCode == tileCode).ToList()) {
            // Only the transform part is decoded, into one shared NetTransformData that is
            // overwritten each pass, so its position is copied into standing right away.
            NetData.DeserializeObject(new List<NetData> { transformData }, obj.Data, obj.FormatVersion, false);
            standing.Add(new KeyValuePair<string, Vector3>(obj.PrefabId, transformData.Position));
        }

        int count = 0;
        foreach (ObjectTemplate temp in TileTemplate.objects) {
            Vector3 position = transform.TransformPoint(temp.localPosition);
            // A sqrMagnitude below 1 means closer than one metre; a slot whose id already stands
            // there is skipped.
            if (standing.Any(s => s.Key == temp.id && (s.Value - position).sqrMagnitude < 1f))
                continue;
            // Roll against the daily chance: with 0.25 the object comes back only when
            // Random.value is below 0.25.
            if (Random.value >= m_Data.GetDailyProbability(temp.id))
                continue;

            Debug.LogFormat("Respawned {0} at {1}", temp.id, TileTemplate.Index);
            LocalClient.ObjectCreateHandler.RequestCreateWithPosition(temp.id, position,
                                                                      transform.rotation * Quaternion.Euler(temp.localEulerAngles));
            // Pre-increment: with tilesPerFrame 20 the pass yields after the 20th, 40th and later
            // creations; skipped slots are not counted.
            if (++count % tilesPerFrame == 0) {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private IEnumerator RespawnCreatures() {
        var rest = new List<string>();
        int count = 0;
        var queued = Data.DeadCreatures.ToList();
        foreach (var creatureId in queued) {
            var pos = TileTemplate.creaturesPositions;
            var spawnObj = pos[Random.Range(0, pos.Count)];

            // A random entry of creaturesPositions is used as an offset, rotated and moved by the
            // tile's transform into world space.
            var spawnPos = TileTemplate.position + TileTemplate.rotation * spawnObj;

            // A failed roll keeps the id in rest, so it is tried again on the next creature pass.
            if (Random.value > RespawnData.Instance.GetCreatureRespawnProbability(creatureId)) {
                rest.Add(creatureId);
                continue;
            }

            // The creature gets a random yaw around the up axis, and AuthRegisterCreature is
            // passed as the creation callback.
            LocalClient.ObjectCreateHandler.RequestCreateWithPosition(creatureId, spawnPos, Quaternion.AngleAxis(Random.value * 360, Vector3.up), AuthRegisterCreature, false);

            // Post-increment: count is 0 on the first spawn, so with the default of 20 the pass
            // yields after the 1st, 21st and 41st spawns.
            if (count++ % creaturesPerFrame == 0) {
                yield return new WaitForEndOfFrame();
            }
        }
        // A copy of DeadCreatures is enumerated, and deaths queued during the run are kept after
        // the loop.
        Data.DeadCreatures = rest.Concat(Data.DeadCreatures.Skip(queued.Count)).ToList();
        SetDirty();
    }
}

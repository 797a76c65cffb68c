/*
 * Keeps the player's buildings keyed by string ID, but only for the three IDs listed as unique. It
 * also records which building is current and an effect id. Serialize writes every stored building
 * as a list, then the current UID and the effect id. Deserialize rebuilds the dictionary from that
 * list and skips any ID that is not unique. Removing a building does not delete its entry: the
 * entry stays, marked as packed.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using NetObjects;
using Transport;
using KeyValueStorage;
using UnityEngine;

public class PlayerBuildingsData : NetData, IEnumerable<PlayerBuildingData> {

    public Dictionary<string, PlayerBuildingData> UniqueBuildings = new Dictionary<string, PlayerBuildingData>();
    public UID CurrentBuildingUID = UID.Invalid;
    public string CurrenBuildingEffectId;

    /// <summary>
    /// Only these IDs are ever stored; IsUnique and every add path check against this list.
    /// </summary>
    readonly IEnumerable<string> unique = new List<string>() { SHELTER_ID, WORKSHOP_ID, SLEIGH_ID };

    const string SHELTER_ID = "Shelter";
    const string WORKSHOP_ID = "Workshop";
    const string SLEIGH_ID = "Sleigh";

    public override NetDataType DataType => NetDataType.PlayerBuildings;

    IEnumerable<PlayerBuildingData> AllBuildings => UniqueBuildings.Values;

    public static PlayerBuildingsData CreateDefaultData() {
        var data = new PlayerBuildingsData();
        return data;
    }

    /// <summary>
    /// Both sides are compared as UInt32. The result is null when the current UID is Invalid or
    /// when no stored building carries it.
    /// </summary>
    public PlayerBuildingData CurrentBuildingData => (UInt32)CurrentBuildingUID == (UInt32)UID.Invalid ? null : AllBuildings.FirstOrDefault(d => (UInt32)d.UID == (UInt32)CurrentBuildingUID);

    public PlayerBuildingData ShelterUID => GetById(SHELTER_ID);

    public PlayerBuildingData WorkshopInfo => GetById(WORKSHOP_ID);

    public override void Serialize(NetworkWriter writer) {
        SerializeList(writer, AllBuildings.ToList(), MakeNullableSerializer<PlayerBuildingData>((w, i) => i.Serialize(w)));
        writer.WritePackedUInt32((UInt32)CurrentBuildingUID);
        writer.Write(CurrenBuildingEffectId);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion) {
        // Every entry is read before the dictionary is cleared, so the old contents stay until the
        // whole list has been read.
        var datas = DeserializeList(reader, MakeNullableDeserializer<PlayerBuildingData>((r) => new PlayerBuildingData().Deserialize(r, formatVersion)));
        UniqueBuildings.Clear();
        foreach (var data in datas) {
            if (IsUnique(data.ID)) {
                // The indexer is used instead of Add, so when two entries share an ID the later
                // one wins and no exception is thrown.
                UniqueBuildings[data.ID] = data;
            }
        }
        CurrentBuildingUID = (UID)reader.ReadPackedUInt32();
        CurrenBuildingEffectId = reader.ReadString();
    }

    public bool IsUnique(string id) {
        return unique.Contains(id);
    }

    public bool HasBuildingData(string id) {
        return GetById(id) != null;
    }

    public PlayerBuildingData GetById(string id) {
        if (!UniqueBuildings.ContainsKey(id)) {
            return null;
        }
        return UniqueBuildings[id];
    }

    public void AddOrUpdateBuildingData(PlayerBuildingData data) {
        Debug.Log("Got new building: " + data.ToString());
        // Data with any other ID is ignored without an error, although it is still logged above.
        if (IsUnique(data.ID)) {
            if (GetById(data.ID) == null) {
                UniqueBuildings.Add(data.ID, data);
            } else {
                UniqueBuildings[data.ID] = data;
            }
        }
    }

    public void RemoveBuildingData(UID uid) {
        // The lookup matches by UID, not ID, so callers only need the placed instance's UID.
        var buildingData = AllBuildings.FirstOrDefault(x => (UInt32)x.UID == (UInt32)uid);
        if (buildingData == null) {
            Debug.LogErrorFormat("Can't remove building data with uid = {0} because it does not exist!", uid);
            return; 
        }

        // A unique building keeps its entry. For example, removing the Shelter with UID 5 leaves
        // GetById("Shelter") returning it, but with IsPacked true and UID Invalid.
        if (IsUnique(buildingData.ID)) {
            buildingData.IsPacked = true;
            buildingData.UID = UID.Invalid;
        }
    }

    public IEnumerator<PlayerBuildingData> GetEnumerator() {
        return AllBuildings.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return AllBuildings.GetEnumerator();
    }
}

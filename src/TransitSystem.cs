/*
 * Keeps a networked map from each transit station to its active flag and player spawn position.
 * Changes go through CmdUpdateStationData, which sends an UpdateStationDataCmd; the handler
 * registered in OnInit replaces that station's entry and marks the data dirty. Lookups for
 * stations with no entry return inactive and Vector3.zero. On the wire each station id is one
 * byte, followed by its flag and its position.
 */
using NetObjects;
using System.Collections.Generic;
using Transport;
using KeyValueStorage;
using UnityEngine;

public class StationData
{
    public bool IsActive;
    public Vector3 PlayerSpawnPosition;

    public StationData(bool isActive, Vector3 playerSpawnPosition)
    {
        IsActive = isActive;
        PlayerSpawnPosition = playerSpawnPosition;
    }

    public StationData(NetworkReader reader)
    {
        IsActive = reader.ReadBoolean();
        PlayerSpawnPosition = reader.ReadVector3();
    }

    /// <summary>
    /// Reads the same layout as the one-argument constructor; the format version is not consulted.
    /// </summary>
    public StationData(NetworkReader reader, FormatVersion formatVersion)
    {
        IsActive = reader.ReadBoolean();
        PlayerSpawnPosition = reader.ReadVector3();
    }

    /// <summary>
    /// The field order must match the reading constructors: flag first, then position.
    /// </summary>
    public void Serialize(NetworkWriter writer)
    {
        writer.Write(IsActive);
        writer.Write(PlayerSpawnPosition);
    }
}

public class TransitSystemData : NetData
{
    Dictionary<TransitStation, StationData> m_Destinations = new Dictionary<TransitStation, StationData>();

    public override NetDataType DataType => NetDataType.TransitSystem;

    public bool IsActive(TransitStation id)
    {
        StationData state;
        if (m_Destinations.TryGetValue(id, out state))
        {
            return state.IsActive;
        }
        return false;
    }

    public Vector3 GetPlayerSpawnPosition(TransitStation id)
    {
        StationData state;
        if (m_Destinations.TryGetValue(id, out state))
        {
            return state.PlayerSpawnPosition;
        }
        return Vector3.zero;
    }

    public void UpdateStationData(TransitStation id, StationData data)
    {
        // Overwrites any existing entry for the station, so the latest update wins and nothing is
        // merged.
        m_Destinations[id] = data;
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        // Replaces the whole map. The byte read here is cast back to TransitStation to mirror the
        // byte written in Serialize, so station values must fit in one byte.
        m_Destinations = DeserializeDictionary(reader, (r) => (TransitStation)r.ReadByte(), (r) => new StationData(r));
    }

    public override void Serialize(NetworkWriter writer)
    {
        SerializeDictionary(writer, m_Destinations, (w, id) => w.Write((byte)id), (w, stationData) => stationData.Serialize(w));
    }
}

public class TransitSystem : NetBehaviour<TransitSystemData>
{
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<UpdateStationDataCmd>(HandleUpdateStationData);
    }

    public void CmdUpdateStationData(TransitStation station, bool isActive, Vector3 stationTerminalPosition)
    {
        SendCommand(new UpdateStationDataCmd { Station = station, IsActive = isActive, StationTerminalPosition = stationTerminalPosition });
    }

    public bool IsActive(TransitStation station)
    {
        return Data.IsActive(station);
    }

    public Vector3 GetPlayerSpawnPosition(TransitStation station)
    {
        return Data.GetPlayerSpawnPosition(station);
    }

    void HandleUpdateStationData(UpdateStationDataCmd cmd)
    {
        Data.UpdateStationData(cmd.Station, new StationData(cmd.IsActive, cmd.StationTerminalPosition));
        SetDirty("StationDataUpdated");
    }
}

/*
 * Holds the clock's shared state: elapsed seconds and a survived-days count per player UID.
 * Serialize writes Time, then the entry count, then each packed UID with its value, and
 * Deserialize reads them back in the same order.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;

/// <summary>
/// Data of day/night cycle, that include day phase and time.
/// </summary>
public sealed class DayNightData : NetData
{
    public float Time;
    public Dictionary<UID, int> SurvivedDays = new Dictionary<UID, int>();
    
    public override NetDataType DataType
    {
        get { return NetDataType.DayNight; }
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Time);

        writer.Write(SurvivedDays.Count);
        foreach (KeyValuePair<UID, int> line in SurvivedDays)
        {
            writer.WritePackedUInt32((uint)line.Key);
            writer.Write(line.Value);
        }
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        Time = reader.ReadSingle();
        // Data written before the DaysSurvived format version holds only Time, so the table is
        // left as it is. Otherwise entries are assigned into the existing dictionary key by key.
        if (formatVersion >= FormatVersion.DaysSurvived)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                UID key = (UID)reader.ReadPackedUInt32();
                int value = reader.ReadInt32();
                SurvivedDays[key] = value;
            }
        }
    }
}

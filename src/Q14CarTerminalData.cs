/*
 * Holds the car terminal's network data, which adds the passenger list to the base terminal data.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;

public class Q14CarTerminalData : NewTerminalData
{
    public override NetDataType DataType { get { return NetDataType.Q14CarTerminalData; } }

    public List<UID> Passengers = new List<UID>();

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        // Written after the base fields, with each UID as a packed uint32; Deserialize must read
        // in the same order.
        NetData.SerializeList<UID>(writer, Passengers, (w, uid) => { w.WritePackedUInt32((uint)uid); });
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);

        // Builds a new list instance rather than refilling the old one.
        Passengers = NetData.DeserializeList<UID>(reader, r => (UID)r.ReadPackedUInt32());
    }
}

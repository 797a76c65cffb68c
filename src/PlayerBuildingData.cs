/*
 * Describes one player building and sends it over the network. Serialize and Deserialize must
 * handle the fields in the same order, with the items last.
 */
using System;
using Transport;
using KeyValueStorage;
using UnityEngine;

public class PlayerBuildingData {

    public string ID;
    public UID UID;
    public bool IsPacked;
    public byte Level;

    public BuildingItemsData Items = new BuildingItemsData();

    public void Serialize(NetworkWriter writer) {
        writer.Write(ID);
        // The UID goes out as a packed unsigned integer, and Deserialize casts it back the same
        // way.
        writer.WritePackedUInt32((UInt32)UID);
        writer.Write(IsPacked);
        writer.Write(Level);
        Items.Serialize(writer);
    }

    /// <summary>
    /// Fills this instance in place and returns it, so a building can be created and read in one
    /// expression.
    /// </summary>
    public PlayerBuildingData Deserialize(NetworkReader reader, FormatVersion formatVersion) {
        ID = reader.ReadString();
        UID = (UID)reader.ReadPackedUInt32();
        IsPacked = reader.ReadBoolean();
        Level = reader.ReadByte();
        
        Items.Deserialize(reader, formatVersion);
        return this;
    }

    public override string ToString() {
        return "UID: "+ UID + " ID: " + ID + " LEVEL:" + Level;
    }
}

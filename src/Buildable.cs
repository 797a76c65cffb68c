/*
 * Syncs a buildable's level, owner, custom name and current users after the base object fields.
 * Deserialize reads them back in the same order and raises LevelChanged or OwnerChanged only when
 * the incoming value differs from the one held. Buildable binds the generic component to this data
 * type.
 */
using KeyValueStorage;
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;

public class BuildableData : ObjectModelData
{
    /// <summary>
    /// Both events start with empty handlers, so they can be invoked without a null check.
    /// </summary>
    public event Action<byte, byte> LevelChanged = (a, b) => { };
    public event Action<UID> OwnerChanged = (a) => { };

    public byte Level;

    public UID OwnerUID;
    public List<UID> CurrentUsers = new List<UID>( );
    public string CustomName;

    public override NetDataType DataType { get { return NetDataType.Buildable; } }

    /// <summary>
    /// This write order must match Deserialize exactly, or every later field reads garbage.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Level);
        writer.WritePackedUInt32((uint)OwnerUID);
        writer.Write(CustomName);
        NetData.SerializeList(writer, CurrentUsers, (w, v) => { w.WritePackedUInt32((uint)v); });
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);

        byte oldLevel = Level;
        Level = reader.ReadByte();
        if (oldLevel != Level)
        {
            LevelChanged(oldLevel, Level);
        }

        UID oldOwnerUid = OwnerUID;
        OwnerUID = (UID)reader.ReadPackedUInt32( );
        if (oldOwnerUid != OwnerUID) {
            OwnerChanged(OwnerUID);
        }
        
        CustomName = reader.ReadString( );

        // The list is replaced with a new instance rather than updated in place.
        CurrentUsers = NetData.DeserializeList(reader, (r) => { return (UID)r.ReadPackedUInt32(); }).ToList( );
    }
}

public class Buildable : Buildable<BuildableData>
{
}

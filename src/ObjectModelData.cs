/*
 * Adds a dead flag and the last attacker's id to the base stat data; they are written after the
 * base fields and read back in the same order. ObjectModel binds this data to the generic model.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class ObjectModelData : StatHolderData
{
    public bool Dead;
    public UID LastAttacker;

    public override NetDataType DataType { get { return NetDataType.ObjectModel; } }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Dead);
        // The UID travels as a packed unsigned 32-bit value and is cast back on read.
        writer.WritePackedUInt32((uint)LastAttacker);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        Dead = reader.ReadBoolean();
        LastAttacker = (UID)reader.ReadPackedUInt32();
    }
}

public class ObjectModel : ObjectModel<ObjectModelData>
{
}

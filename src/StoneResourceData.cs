/*
 * Network data for a stone resource: the state byte is written after the base fields and read back
 * in the same order.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class StoneResourceData : BaseResourceData
{
    public byte State;

    public override NetDataType DataType => NetDataType.StoneResource;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(State);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        State = reader.ReadByte();
    }
}

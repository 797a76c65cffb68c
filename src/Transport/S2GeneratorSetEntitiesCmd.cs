/*
 * Command carrying two entity UIDs, each written in packed form after the base command fields.
 */
namespace Transport;

class S2GeneratorSetEntitiesCmd : CmdMsgBase
{
    public KeyValueStorage.UID Entity;
    public KeyValueStorage.UID Entity2;

    public override CustomMsgType MsgType => CustomMsgType.S2GeneratorSetEntitiesCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)Entity);
        // Entity2 goes second, so Deserialize has to read Entity first or the two values trade
        // places.
        writer.WritePackedUInt32((uint)Entity2);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Entity = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        Entity2 = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

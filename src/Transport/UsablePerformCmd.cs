/*
 * Command carrying a Sender UID in packed form; UsablePerformWithItemCmd derives from it and
 * appends an item.
 */
namespace Transport;

class UsablePerformCmd : CmdMsgBase
{
    public KeyValueStorage.UID Sender;

    public override CustomMsgType MsgType => CustomMsgType.UsablePerformCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        // Cast to uint for the packed writer; Deserialize casts back to UID.
        writer.WritePackedUInt32((uint)Sender);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Sender = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }

    public override string ToString()
    {
        return base.ToString();
    }
}

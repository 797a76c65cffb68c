/*
 * Command carrying one Sender UID, written in packed form after the base command fields.
 */
namespace Transport;

public class PerformAfterTinkeringCmd : CmdMsgBase
{
    public KeyValueStorage.UID Sender;

    public override CustomMsgType MsgType => CustomMsgType.PerformAfterTinkeringCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // Cast to uint for the packed writer; Deserialize reverses this with ReadPackedUInt32 and
        // a cast back to UID.
        writer.WritePackedUInt32((uint)Sender);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Sender = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

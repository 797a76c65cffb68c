/*
 * Command naming the interrupting player by UID, written as a packed unsigned integer after the
 * base command fields.
 */
namespace Transport;

public class ScrapSourceInterruptSearchingCmd : CmdMsgBase
{
    public KeyValueStorage.UID InterruptingPlayerUID;

    public override CustomMsgType MsgType => CustomMsgType.ScrapSourceInterruptSearchingCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        
        // Cast to uint for the packed writer; Deserialize casts it back to UID.
        writer.WritePackedUInt32((uint)InterruptingPlayerUID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        InterruptingPlayerUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

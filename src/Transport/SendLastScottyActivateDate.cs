/*
 * Command carrying a day number as a four-byte int and a UID in packed form, written after the
 * base fields and read in the same order.
 */
namespace Transport;

/// <summary>
/// The name ends in neither Cmd nor Rpc, but the class still derives from CmdMsgBase.
/// </summary>
public class SendLastScottyActivateDate : CmdMsgBase
{
    public int Day;
    public KeyValueStorage.UID UID;

    public override CustomMsgType MsgType => CustomMsgType.SendLastScottyActivateDate;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        
        writer.Write(Day);
        writer.WritePackedUInt32((uint)UID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Day = reader.ReadInt32();
        UID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

/*
 * Command carrying a registration flag and a terminal UID: the boolean is written first, then the
 * packed UID, and both are read in that order.
 */
namespace Transport;

public class ScrapSourceBackMappingsCmd : CmdMsgBase
{
    public bool IsRegister;
    /// <summary>
    /// Packed on the wire through a uint cast and cast back to UID on read.
    /// </summary>
    public KeyValueStorage.UID TerminalUID;

    public override CustomMsgType MsgType => CustomMsgType.ScrapSourceBackMappingsCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        
        writer.Write(IsRegister);
        writer.WritePackedUInt32((uint)TerminalUID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        IsRegister = reader.ReadBoolean();
        TerminalUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

/*
 * Command carrying one Hub.HubMusicButton value after the base command fields.
 */
namespace Transport;

class HubMusicButtonCmd : CmdMsgBase
{
    public Hub.HubMusicButton Button;

    public override CustomMsgType MsgType => CustomMsgType.HubMusicButtonCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // Sent as one byte, so only values 0 to 255 survive; Deserialize casts back without a
        // range check.
        writer.Write((byte)Button);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Button = (Hub.HubMusicButton)reader.ReadByte();
    }
}

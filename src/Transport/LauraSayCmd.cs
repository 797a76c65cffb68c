/*
 * Command carrying two strings, a message id and then a sound id, after the base fields;
 * Deserialize reads them in that order, so reordering one side swaps the values.
 */
namespace Transport;

class LauraSayCmd : CmdMsgBase
{
    public string MessageID;
    public string SoundID;

    public override CustomMsgType MsgType => CustomMsgType.LauraSayCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(this.MessageID);
        writer.Write(this.SoundID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        this.MessageID = reader.ReadString();
        this.SoundID = reader.ReadString();
    }
}

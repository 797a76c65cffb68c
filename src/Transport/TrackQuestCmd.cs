/*
 * Command carrying one QuestID string, written after the base command fields and read back in the
 * same order.
 */
namespace Transport;

public class TrackQuestCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.TrackQuestCmd;

    public string QuestID;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(QuestID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        QuestID = reader.ReadString();
    }
}

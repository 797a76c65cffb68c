/*
 * RPC naming a completed quest step by two strings, QuestID then StepID, written after the
 * Receiver id and read back in that order.
 */
namespace Transport;

public class QuestStepCompleteRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.QuestStepCompleteRpc;

    public string QuestID;

    public string StepID;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.QuestID);
        writer.Write(this.StepID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        this.QuestID = reader.ReadString();
        this.StepID = reader.ReadString();
    }
}

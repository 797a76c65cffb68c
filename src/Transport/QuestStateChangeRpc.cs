/*
 * RPC reporting a quest's new state: after the Receiver id it writes the QuestID string, the state
 * as one byte and the Sender.
 */
namespace Transport;

using KeyValueStorage;

public class QuestStateChangeRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.QuestStateChangeRpc;

    public string QuestID;

    public CompletionState State;

    public UID Sender;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.QuestID);
        writer.Write((byte)this.State);
        // Sender goes out as a fixed four-byte uint, not the packed form other messages use, so it
        // must be read with ReadUInt32.
        writer.Write((uint)this.Sender);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        this.QuestID = reader.ReadString();
        this.State = (CompletionState)reader.ReadByte();
        this.Sender = (UID)reader.ReadUInt32();
    }
}

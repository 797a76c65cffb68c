namespace Transport;

/// <summary>
/// Adds a message to the chat. MessageData must be set before sending.
/// </summary>
public class SendChatMessageCmd : CmdMsgBase
{
    public ChatData.ChatMessageData MessageData;

    public override CustomMsgType MsgType => CustomMsgType.SendChatMessageCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        MessageData.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        MessageData = new ChatData.ChatMessageData(reader);
    }
}

/*
 * Command carrying a LauraMessage array, encoded as an int count followed by each message's own
 * serialization.
 */
using System.Collections.Generic;
using SideQuest4;

namespace Transport;

class LauraSayTriggerCmd : CmdMsgBase
{
    public LauraMessage[] Messages;

    public override CustomMsgType MsgType => CustomMsgType.LauraSayTriggerCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // The count tells Deserialize how many entries follow: three messages write 3, then three
        // message payloads.
        writer.Write(this.Messages.Length);

        foreach (var message in this.Messages)
        {
            message.Serialize(writer);
        }
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        // A count of zero or less skips the loop and leaves an empty array.
        int messagesCount = reader.ReadInt32();

        var messagesList = new List<LauraMessage>();
        for (int i = 0; i < messagesCount; i++)
        {
            messagesList.Add(new LauraMessage(reader));
        }

        this.Messages = messagesList.ToArray();
    }
}

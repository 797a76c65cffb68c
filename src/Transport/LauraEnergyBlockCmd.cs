/*
 * Command wrapping one LauraMessage: after the base fields the message serializes itself, and
 * Deserialize rebuilds it through the LauraMessage reader constructor.
 */
using SideQuest4;

namespace Transport;

class LauraEnergyBlockCmd : CmdMsgBase
{
    public LauraMessage Message;

    public override CustomMsgType MsgType => CustomMsgType.LauraEnergyBlockCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        this.Message.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        this.Message = new LauraMessage(reader);
    }
}

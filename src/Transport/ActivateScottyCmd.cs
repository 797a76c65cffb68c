/*
 * Command with no fields beyond its base; only the message type differs.
 */
namespace Transport;

public class ActivateScottyCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.ActivateScottyCmd;
}

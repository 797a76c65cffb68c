/*
 * Payload-free command; its message type is the only information it carries.
 */
namespace Transport;

class BigGatesTerminalOpenedCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.BigGatesTerminalOpenedCmd;
}

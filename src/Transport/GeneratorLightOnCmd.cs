/*
 * Command with no payload; only its message type distinguishes it.
 */
namespace Transport;

class GeneratorLightOnCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.GeneratorLightOnCmd;
}

/*
 * Command with no payload; only its message type identifies it.
 */
namespace Transport;

class LauraEmergencyCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.LauraEmergencyCmd;
}

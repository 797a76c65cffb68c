/*
 * Command with no fields of its own; its type is the signal.
 */
namespace Transport;

public class SpoilageControllerAllowToSpoilingCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.SpoilageControllerAllowToSpoilingCmd;
}

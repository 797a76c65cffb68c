/*
 * Command with no fields of its own beyond the base message.
 */
namespace Transport
{
    public class ObjModelDieCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.ObjModelDieCmd;
    }
}

/*
 * Internal command with no payload, typed TinkeringStateCmd.
 */
namespace Transport
{
    class TinkeringStateCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.TinkeringStateCmd;
    }
}

/*
 * Command with no payload, sent under the ObjectExplode type id.
 */
namespace Transport
{
    public class ObjectExplodeCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.ObjectExplode;
    }
}

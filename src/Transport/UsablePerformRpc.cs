/*
 * Concrete RPC that adds only its type id; the Sender payload comes from UsablePerformRpcAbstract.
 */
namespace Transport
{
    public class UsablePerformRpc : UsablePerformRpcAbstract
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.UsablePerformRpc; } }
    }
}

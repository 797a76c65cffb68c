/*
 * RPC with no payload beyond the Receiver id from RpcMsgBase.
 */
namespace Transport;

class LauraDeactivateRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.LauraDeactivateRpc;
}

/*
 * Sealed perform RPC adding no fields to UsablePerformRpcAbstract, only its type.
 */
namespace Transport;

public sealed class EmptyUsablePerformRpc : UsablePerformRpcAbstract
{
    public override CustomMsgType MsgType => CustomMsgType.EmptyUsablePerformRpc;
}

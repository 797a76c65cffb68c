namespace Transport;

/// <summary>
/// Visual RPC whose payload is just the Sender and StateID of its base.
/// </summary>
public class NewTerminalVisualEnterRpc : NewTerminalVisualRpcAbstract
{
    public override CustomMsgType MsgType => CustomMsgType.NewTerminalVisualEnterRpc;
}

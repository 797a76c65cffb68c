namespace Transport;

/// <summary>
/// Visual RPC carrying only the Sender and StateID defined by its base.
/// </summary>
public class NewTerminalVisualPerformRpc : NewTerminalVisualRpcAbstract
{
    public override CustomMsgType MsgType => CustomMsgType.NewTerminalVisualPerformRpc;
}

namespace Transport;

/// <summary>
/// Makes every copy of a yeti roar.
/// </summary>
public class YetiRoarRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.YetiRoarRpc;
}

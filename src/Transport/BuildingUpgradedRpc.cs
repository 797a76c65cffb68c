namespace Transport;

/// <summary>
/// Tells every copy of a building that it was upgraded.
/// </summary>
public class BuildingUpgradedRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.BuildingUpgradedRpc;
}

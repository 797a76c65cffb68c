namespace Transport;

/// <summary>
/// Asks the aura holder to remove all its auras.
/// </summary>
public class ClearAurasCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.ActorClearAurasCmd;
}

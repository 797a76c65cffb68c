namespace Transport;

/// <summary>
/// Asks a burner to go out.
/// </summary>
public class BurnerSnuffOutCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.BurnerSnuffOutCmd;
}

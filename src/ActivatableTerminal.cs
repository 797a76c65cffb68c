/*
 * Gives terminals a remote on/off switch. CmdActivate sends an ActivatableTerminalActivateCmd
 * through the terminal's own identity. The handler registered in OnInit picks one of the two
 * states each subclass supplies, using the command's flag, applies that state and performs it at
 * once.
 */
using NetObjects;
using Transport;

public class ActivatableTerminalData : TerminalData
{
    public override NetDataType DataType => NetDataType.ActivatableTerminal;
}

public abstract class ActivatableTerminal : ActivatableTerminal<ActivatableTerminalData>
{
}

public abstract class ActivatableTerminal<T> : Terminal<T>, IActivatableTerminal where T : ActivatableTerminalData, new()
{
    protected abstract TerminalState StateOFF { get; }
    protected abstract TerminalState StateON { get; }
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<ActivatableTerminalActivateCmd>(ReceiveActivateCmd);
    }

    public void CmdActivate(bool active)
    {
        SendCommand(new ActivatableTerminalActivateCmd { Active = active });
    }

    private void ReceiveActivateCmd(ActivatableTerminalActivateCmd cmd)
    {
        AuthSetState(cmd.Active ? StateOFF : StateON);
        AuthPerform();
    }
}

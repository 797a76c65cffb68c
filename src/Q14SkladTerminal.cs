/*
 * A storage door terminal whose perform handlers each show a looping bubble: door opened when
 * non-active, locked from the other side on error, and no electricity when broken.
 */
using KeyValueStorage;

public class Q14SkladTerminal : Terminal
{
    protected override void VisualPerformNonActive(UID sender)
    {
        base.VisualPerformNonActive(sender);
        LoopBubbles(new[] { "Dialog:Terminal:DoorOpened" }, -1);
    }

    protected override void VisualPerformError(UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(new[] { "Dialog:Terminal:DoorLockedOtherSide" }, -1);
    }

    protected override void VisualPerformBroken(UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(new[] { "Dialog:S15RedLights:NoElectricity" }, -1);
    }
}

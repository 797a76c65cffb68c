/*
 * Opens linked doors when the Active state is performed, then drops itself to NonActive. Later
 * uses show the "opened" messages, and Error uses show the error messages.
 */
using UnityEngine;

public class TerminalDoor : Terminal
{
    [SerializeField]
    [Header("THIS TERMINAL")]
    [Space(10)]
    Door[] m_Doors;

    public string[] m_Opened = { "Dialog:Terminal:DoorOpened" };
    public string[] m_Closed = { "Dialob:Terminal:DoorLocked"};

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);

        // Each door is switched to Error through its own command and then performed with the same
        // sender.
        foreach (var item in m_Doors)
        {
            item.SendSetStateCmd(TerminalState.Error);
            item.Perform(sender);
        }
        AuthSetState(TerminalState.NonActive);
    }
    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
        LoopBubbles(m_Opened);
    }
    /// <summary>
    /// Shows the closed messages only while the terminal's current state is NonActive.
    /// </summary>
    protected override void VisualPerformBroken(KeyValueStorage.UID sender)
    {
        if (State != TerminalState.NonActive)
            return;
        base.VisualPerformBroken(sender);
        LoopBubbles(m_Closed);
    }
    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(m_Error);
    }
}

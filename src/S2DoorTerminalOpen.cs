/*
 * Opening half of the paired door control. Performing it while Active sets every door to Error and
 * performs it, passes Active to the linked S2DoorTerminalClose, and drops this terminal to
 * NonActive. It mirrors that terminal's Broken-door step.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class S2DoorTerminalOpen : Terminal
{
    [Space(10f)]
    [SerializeField]
    [Header("THIS TERMINAL")]
    private Door[] m_Doors;

    private string[] m_Opened = new string[1] { "Dialog:Terminal:DoorOpened" };

    private string[] m_Closed = new string[1] { "Dialob:Terminal:DoorLocked" };
    [SerializeField] private S2DoorTerminalClose secondTerminal;

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);
        Door[] doors = m_Doors;
        foreach (Door door in doors)
        {
            door.SendSetStateCmd(TerminalState.Error);
            door.Perform(sender);
        }

        // Control returns to the close terminal, so the two alternate; this one stays NonActive
        // until that terminal is used.
        secondTerminal.SendSetStateCmd(TerminalState.Active);
        AuthSetState(TerminalState.NonActive);
    }

    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        LoopBubbles(new[] { "Dialog:S2MassGrave:DoorsUnlocked" });
    }

    /// <summary>
    /// NonActive and Error both show the opened message; Broken shows the locked one.
    /// </summary>
    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
        LoopBubbles(m_Opened);
    }

    protected override void VisualPerformBroken(KeyValueStorage.UID sender)
    {
        base.VisualPerformBroken(sender);
        LoopBubbles(m_Closed);
    }

    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(m_Opened);
    }
}

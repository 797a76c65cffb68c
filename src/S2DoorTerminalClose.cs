/*
 * Closing half of a paired door control. Performing it while Active sets every door to Broken and
 * performs it, hands Active to the linked S2DoorTerminalOpen, and drops this terminal to
 * NonActive. The open terminal does the reverse using the Error state, so each use passes control
 * to the other terminal.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class S2DoorTerminalClose : Terminal
{
    [Space(10f)]
    [SerializeField]
    [Header("THIS TERMINAL")]
    private Door[] m_Doors;

    private string[] m_Opened = new string[1] { "Dialog:Terminal:DoorOpened" };

    private string[] m_Closed = new string[1] { "Dialob:Terminal:DoorLocked" };
    [SerializeField] private S2DoorTerminalOpen secondTerminal;

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);
        Door[] doors = m_Doors;

        foreach (Door door in doors)
        {
            door.SendSetStateCmd(TerminalState.Broken);
            door.Perform(sender);
        }

        // After this, Active lies with the open terminal and this one waits in NonActive until
        // that terminal hands it back.
        secondTerminal.SendSetStateCmd(TerminalState.Active);
        AuthSetState(TerminalState.NonActive);
    }

    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        LoopBubbles(new[] { "Dialog:S2MassGrave:DoorsLocked" });
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
        LoopBubbles(m_Closed);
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

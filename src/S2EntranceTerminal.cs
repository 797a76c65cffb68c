/*
 * Unlocks the entrance once. Performing it while Active sets each door to Error and performs it,
 * drops this terminal to NonActive and raises the custom quest event S2FindWayOut.
 * S2SecurityComputer is what sets it Active. Its Error visual shows a security-locked message.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class S2EntranceTerminal : Terminal
{
    [Space(10f)]
    [SerializeField]
    [Header("THIS TERMINAL")]
    private Door[] m_Doors;

    private string[] m_Opened = new string[1] { "Dialog:Terminal:DoorOpened" };

    private string[] m_Closed = new string[1] { "Dialob:Terminal:DoorLocked" };

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);
        Door[] doors = m_Doors;
        for (int i = 0; i < doors.Length; i++)
        {
            Door door = doors[i];
            door.SendSetStateCmd(TerminalState.Error);
            door.Perform(sender);
        }

        AuthSetState(TerminalState.NonActive);
        Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S2FindWayOut"));
    }

    /// <summary>
    /// Shown while Active, after the security computer has enabled it and before it is used.
    /// </summary>
    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        LoopBubbles(new[] { "Dialog:S2MassGrave:EntranceUnlocked" });
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
        LoopBubbles(m_Opened);
    }

    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(new[] { "Dialog:Terminal:DoorLockedSecurity" });
    }
}

/*
 * Security computer that the generator switches to Active. Performing it then sets each door to
 * Error and performs it, drops to NonActive and performs again at once. That NonActive step sets
 * the entrance terminal and the door message terminal Active. Its bubbles report the emergency in
 * Error, the unlock in Active, and the opened message afterwards.
 */
using NetObjects;
using Transport;

using UnityEngine;

public class S2SecurityComputer : Terminal
{
    [Space(10f)]
    [SerializeField]
    [Header("THIS TERMINAL")]
    private Door[] m_Doors;

    private string[] m_Opened = new string[1] { "Dialog:Terminal:DoorOpened" };

    private string[] m_Closed = new string[1] { "Dialob:Terminal:DoorLocked" };
    [SerializeField] private S2EntranceTerminal entranceTerminal;

    [SerializeField] private TerminalMessage DoorTerminal;

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);
        Door[] doors = m_Doors;
        foreach (Door door in doors)
        {
            door.SendSetStateCmd(TerminalState.Error);
            door.Perform(sender);
        }

        AuthSetState(TerminalState.NonActive);
        // Performing right after the state change runs the NonActive step in the same call, so the
        // next terminals are enabled without another interaction.
        AuthPerform();
    }
    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);
        LoopBubbles(new[] { "Dialog:S2MassGrave:EntranceUnlocked" });
    }
    protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformNonActive(sender);
        entranceTerminal.SendSetStateCmd(TerminalState.Active);
        DoorTerminal.SendSetStateCmd(TerminalState.Active);
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
        LoopBubbles(m_Opened);
    }

    protected override void VisualPerformBroken(KeyValueStorage.UID sender)
    {
        base.VisualPerformBroken(sender);
        LoopBubbles(m_Opened);
    }

    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(new[] { "Dialog:S2MassGrave:AttentionEmergency" });
    }
}

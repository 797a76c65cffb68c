/*
 * Opens a set of doors from a terminal. Performing it in the Active or Broken state sets each door
 * in m_Doors to Error and performs it for the same sender. The visual side only shows bubbles: the
 * opened message for NonActive and the inherited error lines for Error.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class S2AdministratorTerminal : Terminal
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
		foreach (Door door in doors)
		{
			door.SendSetStateCmd(TerminalState.Error);
			door.Perform(sender);
		}
	}

	protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
	{
		base.VisualPerformNonActive(sender);
		LoopBubbles(m_Opened);
	}

	protected override void AuthPerformBroken(KeyValueStorage.UID sender)
	{
		base.AuthPerformBroken(sender);
		Door[] doors = m_Doors;
		foreach (Door door in doors)
		{
			door.SendSetStateCmd(TerminalState.Error);
			door.Perform(sender);
		}
	}

	protected override void VisualPerformError(KeyValueStorage.UID sender)
	{
		base.VisualPerformError(sender);
		LoopBubbles(m_Error);
	}
}

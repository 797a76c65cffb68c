/*
 * Resets a list of Activators. When performed in NonActive on the authority, it sends each listed
 * Activator a NonActive state command and then marks itself Broken. A null list is skipped.
 */
using System.Collections.Generic;
using Transport;

using UnityEngine;

public class CleanUpActivators : ActivatableTerminal
{
	[SerializeField]
	[Header("CleanUp's fields")]
	private List<Activator> _activatorsForCleanUp;

	protected override TerminalState StateOFF => TerminalState.NonActive;

	protected override TerminalState StateON => TerminalState.Active;

	protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
	{
		base.AuthPerformNonActive(sender);
		if (_activatorsForCleanUp != null)
		{
			foreach (Activator item in _activatorsForCleanUp)
			{
				item.SendSetStateCmd(TerminalState.NonActive);
			}
		}

		AuthSetState(TerminalState.Broken);
	}
}

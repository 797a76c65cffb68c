/*
 * Contract Activator uses to switch its linked terminals on or off.
 */
using UnityEngine;

public interface IActivatableTerminal
{
	void CmdActivate(bool active);
}

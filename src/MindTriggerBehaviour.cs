/*
 * On an authoritative use, finds the sending player and has their mind system think the configured
 * line.
 */
using KeyValueStorage;
using UnityEngine;

public class MindTriggerBehaviour : UsableCmd
{
	[SerializeField]
	private string m_MindID;

	public override void AuthPerform(UID sender)
	{
		base.AuthPerform(sender);

		var player = Locator.ObjectCreator.Get<Player>(sender);

		player.MindSystem.Think(m_MindID);
	}
}

/*
 * Final tower of the chain: its Active perform sets the central door to Error, notifies the
 * AllLasersActivated quest event and lights the lamp, which deserialisation also restores.
 */
using UnityEngine;
using KeyValueStorage;

public class LastLaserTowerTerminal : LaserTowerTerminal
{
	[SerializeField]
	private Door m_CentralDoor;

	[SerializeField]
	private StreetLamp m_Lamp;

	private float m_FullIntensity;

	protected override void AuthPerformActive(UID sender)
	{
		// Both references are required; if either is missing, nothing runs, not even the base
		// perform.
		if (m_CentralDoor == null || m_Lamp == null)
		{
			return;
		}
		base.AuthPerformActive(sender);
		if (m_CentralDoor.State != TerminalState.Error)
		{
			m_CentralDoor.SendSetStateCmd(TerminalState.Error);
			m_CentralDoor.Perform();
		}
		QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "AllLasersActivated", false, false);
		if (!m_Lamp.IsLighted)
		{
			m_Lamp.LightOn(true);
		}
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		if (Data.State == TerminalState.Active && !m_Lamp.IsLighted)
		{
			m_Lamp.LightOn(true);
		}
	}
}

/// <summary>
/// Maps the panel's shared on/off state onto the bunker's emergency lights.
/// </summary>
public class EmergencyLightsPanel : LightsPanel
{
	protected override void UpdateLights()
	{
		m_BunkerLightController.TurnEmergency(Data.On);
	}
}

/// <summary>
/// Maps the panel's shared on/off state onto the bunker's simple point and spot lights.
/// </summary>
public class SimpleLightsPanel : LightsPanel
{
	protected override void UpdateLights()
	{
		m_BunkerLightController.TurnSimple(Data.On);
	}
}

/*
 * Networked switch panel. Each authority use flips the shared On flag, marks it dirty for sync and
 * applies it, while other copies apply it after deserializing. Subclasses pick the light group
 * that UpdateLights drives.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

public class LightsPanelData : UsableData
{
	public bool On;

	public override NetObjects.NetDataType DataType => NetObjects.NetDataType.LightsPanel;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(On);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		On = reader.ReadBoolean();
	}
}
public abstract class LightsPanel : UsableCmd<LightsPanelData>
{
	[SerializeField]
	protected BunkerLightController m_BunkerLightController;

	public override void AuthPerform(UID sender)
	{
		base.AuthPerform(sender);
		Data.On = !Data.On;
		SetDirty();
		UpdateLights();
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		UpdateLights();
	}

	protected abstract void UpdateLights();
}

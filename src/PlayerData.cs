/*
 * Network-serializable player state that adds flags and environment to the base actor data,
 * written and read in the same field order.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class PlayerData : ActorData
{
	public bool AdditionalDataGenerated;

	public PlayerEnv Environment;

	public float CameraAngle;

	public bool InSuit;

	public override NetDataType DataType => NetDataType.Player;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(AdditionalDataGenerated);
		// The enum travels as one byte, so its values must fit 0–255.
		writer.Write((byte)Environment);
		writer.Write(InSuit);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		try
		{
			base.Deserialize(reader, formatVersion);
			AdditionalDataGenerated = reader.ReadBoolean();
			Environment = (PlayerEnv)reader.ReadByte();
			// Older streams hold a survived-days count here instead of InSuit; it is forwarded to
			// the day-night control for this actor.
			if (formatVersion < FormatVersion.FullTimeSpan)
			{
				int days = reader.ReadInt32();
				m_Locator.DayNightControl.SetSurvivedDaysCmd(m_Actor.uid, days);
			}
			else
			{
				InSuit = reader.ReadBoolean();
			}
		}
		finally
		{
		}
	}
}

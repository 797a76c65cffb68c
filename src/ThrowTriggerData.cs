/*
 * Holds the synced state of a ThrowTrigger. Both flags are written and read as booleans in the
 * same fixed order, so a new field must be added to both methods at the same position.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public sealed class ThrowTriggerData : NetData
{
	public bool CanCollide;

	public bool IsAttack;

	public override NetDataType DataType
	{
		get
		{
			return NetDataType.ThrowTrigger;
		}
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		CanCollide = reader.ReadBoolean();
		IsAttack = reader.ReadBoolean();
	}

	public override void Serialize(NetworkWriter writer)
	{
		writer.Write(CanCollide);
		writer.Write(IsAttack);
	}
}

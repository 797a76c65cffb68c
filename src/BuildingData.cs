/*
 * Building state on the wire is the base buildable fields followed by one Locked flag, so
 * Deserialize reads in the same order Serialize writes.
 */
using NetObjects;
using Transport;

public class BuildingData : BuildableData
{
	public bool Locked;

	public override NetDataType DataType => NetDataType.Building;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(Locked);
	}

	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		Locked = reader.ReadBoolean();
	}
}

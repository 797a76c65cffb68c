/*
 * Carries the networked spoilage state: the game time of the last update and whether spoiling is
 * suspended.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class SpoilageControllerData : NetData
{
	public float LastUpdateTime;
	public bool IsSpoilingSuspended;

	public override NetDataType DataType
	{
		get { return NetDataType.SpoilageControllerData; }
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		// Fields are read in the same order that Serialize writes them.
		LastUpdateTime = reader.ReadSingle();
		IsSpoilingSuspended = reader.ReadBoolean();
	}

	public override void Serialize(NetworkWriter writer)
	{
		writer.Write(LastUpdateTime);
		writer.Write(IsSpoilingSuspended);
	}
}

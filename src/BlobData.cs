/*
 * Carries a blob's creator id, a collision-handling flag and its remaining time before destruction
 * as network data, written and read in one fixed order.
 */
using NetObjects;
using Transport;

public class BlobData : NetData
{
	public KeyValueStorage.UID Creator;
	public bool ShouldHandleCollision;
	public float TimeToDestroyLeft;

	public override NetDataType DataType
	{
		get { return NetDataType.BlobData; }
	}

	public override void Serialize(NetworkWriter writer)
	{
		writer.WritePackedUInt32((uint)Creator);
		writer.Write(ShouldHandleCollision);
		writer.Write(TimeToDestroyLeft);
	}

	/// <summary>
	/// Fields are read in the same order Serialize writes them and formatVersion is not consulted,
	/// so any change must be made to both methods together.
	/// </summary>
	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		Creator = (KeyValueStorage.UID)reader.ReadPackedUInt32();
		ShouldHandleCollision = reader.ReadBoolean();
		TimeToDestroyLeft = reader.ReadSingle();
	}
}

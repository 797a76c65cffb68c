/*
 * Network data holding only the counter value, written and read as a single Int32 without calling
 * the base serializer.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class PeopleCounterData : NetData
{
	public override NetDataType DataType => NetDataType.PeopleCounterData;
	public int Count = 808;

	public override void Serialize(NetworkWriter writer)
	{
		writer.Write(this.Count);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		this.Count = reader.ReadInt32();
	}
}

/*
 * Terminal data that adds a state identifier string. It is written and read after the base usable
 * data, so both ends parse the same layout.
 */
using Transport;

public class NewTerminalData : UsableData
{
	public string StateID;

	public override NetObjects.NetDataType DataType => NetObjects.NetDataType.NewTerminalData;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(StateID);
	}

	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		StateID = reader.ReadString();
	}
}

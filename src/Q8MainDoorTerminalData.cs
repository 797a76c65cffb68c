/*
 * Terminal data extended with CleanupTimer, the value WaitForCleanup gets from StartTimeout. It is
 * written as a float after the base fields and read back in the same order.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class Q8MainDoorTerminalData : NewTerminalData
{
	public override NetDataType DataType => NetDataType.Q8MainDoorTerminalData;
	public float CleanupTimer;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.CleanupTimer);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		this.CleanupTimer = reader.ReadSingle();
	}
}

/*
 * Adds one float timer to the base terminal data, written after the base fields and read back in
 * that same order.
 */
using Transport;

namespace NetObjects
{
	public class GhoulmannTerminalData : NewTerminalData
	{
		public float Timer = -1f;

		public override NetDataType DataType => NetDataType.GhoulmannTerminalData;

		public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
			Timer = reader.ReadSingle();
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(Timer);
		}
	}
}

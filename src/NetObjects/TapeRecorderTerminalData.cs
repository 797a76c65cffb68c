/*
 * Extends terminal data with a Timer that defaults to -1. Serialize writes it after the base
 * fields, and Deserialize reads it back in the same order.
 */
using Transport;

namespace NetObjects
{
	public class TapeRecorderTerminalData : NewTerminalData
	{
		public float Timer = -1f;

		public override NetDataType DataType
		{
			get
			{
				return NetDataType.TapeRecorderTerminalData;
			}
		}

		public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
			this.Timer = reader.ReadSingle();
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(this.Timer);
		}
	}
}

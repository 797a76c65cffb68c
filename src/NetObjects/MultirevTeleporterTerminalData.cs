/*
 * Synced state of the multirev teleporter: the base terminal fields followed by one float Timer,
 * written and read in the same order; -1 until Picked starts the countdown.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
	public class MultirevTeleporterTerminalData : NewTerminalData
	{
		public float Timer = -1f;

		public override NetDataType DataType
		{
			get
			{
				return NetDataType.MultirevTeleporterTerminalData;
			}
		}

		public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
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

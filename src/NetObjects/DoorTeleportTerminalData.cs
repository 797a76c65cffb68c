/*
 * Synced state of the door teleport terminal: the base terminal fields followed by one float
 * Timer, read in the same order they are written; -1 means no countdown.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
	public class DoorTeleportTerminalData : NewTerminalData
	{
		public float Timer = -1f;

		public override NetDataType DataType
		{
			get
			{
				return NetDataType.DoorTeleportTerminalData;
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

/*
 * Carries the countdown's shared state over the network. Serialize writes the base data, then
 * SecondsCounter as an int and NextSecondTimer as a float, and Deserialize reads them back in that
 * same order and type.
 */
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

namespace M4Lab
{
	public class ChamberRoomTerminalData : NewTerminalData
	{
		public int SecondsCounter;

		public float NextSecondTimer;

		public override NetDataType DataType
		{
			get
			{
				return NetDataType.ChamberRoomTerminalData;
			}
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(this.SecondsCounter);
			writer.Write(this.NextSecondTimer);
		}

		public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
			this.SecondsCounter = reader.ReadInt32();
			this.NextSecondTimer = reader.ReadSingle();
		}
	}
}

/*
 * Terminal data that also stores the UIDs of spawned creatures, writing each one as a packed
 * unsigned 32-bit integer after the base data.
 */
using System.Collections.Generic;
using KeyValueStorage;
using Transport;

namespace NetObjects
{
	public class HologramObstacleCourseData : NewTerminalData
	{
		public List<UID> SpawnedCreatures = new List<UID>();

		public override NetDataType DataType => NetDataType.HologramObstacleCourseData;

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			NetData.SerializeList(writer, SpawnedCreatures, delegate(NetworkWriter w, UID uid)
			{
				w.WritePackedUInt32((uint)uid);
			});
		}

		public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
			// Reads in the same order as Serialize and replaces the list wholesale rather than
			// appending to it.
			SpawnedCreatures = NetData.DeserializeList(reader, (NetworkReader r) => (UID)r.ReadPackedUInt32());
		}
	}
}

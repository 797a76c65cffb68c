/*
 * Network data for EnemySpawner: the base terminal fields followed by the list of spawned enemy
 * UIDs, each written as a packed uint32.
 */
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using NetObjects;
using Transport;

public sealed class EnemySpawnerData : NewTerminalData
{
	public override NetDataType DataType => NetDataType.EnemySpawnerData;
	public List<UID> Enemies = new List<UID>();

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		NetData.SerializeList(writer, this.Enemies, (NetworkWriter w, UID i) => w.WritePackedUInt32((uint)i));
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		// This reads in the same order as Serialize writes: base fields first, then each UID cast
		// back from a packed uint32.
		Enemies = NetData.DeserializeList(reader, (NetworkReader r) => (UID)reader.ReadPackedUInt32()).ToList();
	}
}

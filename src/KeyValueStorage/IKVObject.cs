/*
 * Read-only view of a stored key-value object: UID, tile index and code, raw data, prefab id,
 * format version and size.
 */
using Transport;

namespace KeyValueStorage
{
	public interface IKVObject
	{
		UID UID { get; }

		Index TileIndex { get; }

		ushort TileCode { get; }

		byte[] Data { get; }

		string PrefabId { get; }

		FormatVersion FormatVersion { get; }

		int GetSize();
	}
}

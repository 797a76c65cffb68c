/*
 * Base record for a stored object: UID, tile code, raw data bytes, prefab id and format version.
 * It provides hashes over these values and a rough size estimate.
 */
using System;

namespace KeyValueStorage
{
	public abstract class KVObject : IKVObject
	{
		public UID UID { get; protected set; }

		public ushort TileCode { get; protected set; }

		public Index TileIndex
		{
			get
			{
				return Index.FromCode(TileCode);
			}
		}

		public byte[] Data { get; set; }

		public string PrefabId { get; protected set; }

		public FormatVersion FormatVersion { get; protected set; }

		public KVObject(UID uid, ushort tileCode, byte[] data, string prefabId, FormatVersion formatVersion)
		{
			if (data == null)
			{
				// Data must not be null, because the hashes and ToString iterate it.
				throw new ArgumentNullException("data");
			}
			UID = uid;
			TileCode = tileCode;
			Data = data;
			PrefabId = prefabId;
			FormatVersion = formatVersion;
		}

		public virtual void DownChange(byte[] newData, ushort tileCode, FormatVersion newFormat)
		{
			Data = newData;
			FormatVersion = newFormat;
			TileCode = tileCode;
		}

		public override int GetHashCode()
		{
			int num = 13;
			// Folds the UID, every data byte, the tile code and the format version with multiplier
			// 7. GetDataHash uses only the bytes, so objects with equal data match there but
			// differ here.
			num = num * 7 + UID.GetHashCode();
			byte[] data = Data;
			foreach (byte b in data)
			{
				num = num * 7 + b.GetHashCode();
			}
			num = num * 7 + TileCode.GetHashCode();
			return num * 7 + FormatVersion.GetHashCode();
		}

		public int GetDataHash()
		{
			int num = 13;
			byte[] data = Data;
			foreach (byte b in data)
			{
				num = num * 7 + b.GetHashCode();
			}
			return num;
		}

		public override string ToString()
		{
			return UID.ToString() + " : " + Convert.ToBase64String(Data) + " : " + GetHashCode();
		}

		public int GetSize()
		{
			// Counts 4 bytes for the UID, 2 for the tile code, the data length, the prefab id
			// characters and one more byte. For example, 10 data bytes and a 5-character id give
			// 22.
			return 0 + sizeof(int) + sizeof(short) + Data.Length + PrefabId.Length + 1;
		}
	}
}

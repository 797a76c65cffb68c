/*
 * Requests object creation by prefab id, either from a pose or from raw data with a tile code, or
 * creates the object locally.
 */
using System;
using KeyValueStorage;
using UnityEngine;

namespace Transport
{
	public interface IClientObjectCreateHandler
	{
		void RequestCreateWithPosition(string prefabId, Vector3 position, Quaternion rotation, bool local = false);

		/// <summary>
		/// Unlike the first overload, local has no default here and a UID response handler is
		/// required.
		/// </summary>
		void RequestCreateWithPosition(string prefabId, Vector3 position, Quaternion rotation, Action<UID> responseHandler, bool local);

		void RequestCreateWithData(string prefabId, byte[] data, ushort tileCode, Action<UID> responseHandler, bool local);

		/// <summary>
		/// Here tileCode comes before data, the reverse of RequestCreateWithData; this Try form
		/// reports success through its bool.
		/// </summary>
		bool TryCreateWithDataLocal(string prefabId, ushort tileCode, byte[] data, out IKVObjectSlave obj);

		IKVObjectSlave CreateWithDataLocal(string prefabId, ushort tileCode, byte[] data);
	}
}

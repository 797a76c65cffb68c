/*
 * Spawn callback that builds a GameObject from a position and a NetworkHash128 asset id.
 */
using UnityEngine;

namespace Transport
{
	public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId);
}

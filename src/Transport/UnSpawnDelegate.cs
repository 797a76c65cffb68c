/*
 * Unspawn callback that receives the spawned GameObject.
 */
using UnityEngine;

namespace Transport
{
	public delegate void UnSpawnDelegate(GameObject spawned);
}

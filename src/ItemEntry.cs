/*
 * Serializable pair of an item id and a spawn count.
 */
using System;

[Serializable]
public struct ItemEntry
{
	public string ItemId;

	public int SpawnCount;
}

/*
 * Serializable item id with a spawn count and an integer chance.
 */
using System;

[Serializable]
public struct PossibleItemEntry
{
	public string ItemId;

	public int SpawnCount;

	public int Chance;
}

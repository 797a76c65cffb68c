/*
 * Serializable vault entry with item id, spawn count, chance, char category, value and rare flag.
 */
using System;

[Serializable]
public struct PossibleVaultItemEntry
{
	public string ItemId;

	public int SpawnCount;

	public int Chance;

	public char Category;

	public int Value;

	public bool Rare;
}

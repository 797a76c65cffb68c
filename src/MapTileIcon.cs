/*
 * Serializable pairing of a TileType with its Sprite icon.
 */
using System;
using UnityEngine;

[Serializable]
public struct MapTileIcon
{
	public TileType type;

	public Sprite icon;
}

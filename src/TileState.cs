/*
 * Serializable tile load state: Unloaded (0) or Loaded (1).
 */
using System;

[Serializable]
public enum TileState
{
	Unloaded,
	Loaded
}

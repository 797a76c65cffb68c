/*
 * Serializable bundle holding an array of tile strings.
 */
using System;

[Serializable]
public struct TileBundleData
{
	public string[] tiles;
}

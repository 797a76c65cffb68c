/*
 * Lists tile types and marks four of them as second-world tiles, which GetAllTiles drops unless
 * the second world is enabled. Order follows Enum.GetValues, sorted by underlying value.
 */
using System;
using System.Collections.Generic;

public static class TileTypeExtensions
{
    public static IEnumerable<TileType> GetAllTiles(bool secondWorldEnabled)
    {
        foreach (TileType tileType in Enum.GetValues(typeof(TileType)))
        {
            if (secondWorldEnabled || !tileType.SecondWorldTile())
                yield return tileType;
        }
    }

    public static bool SecondWorldTile(this TileType tileType)
    {
        return tileType == TileType.PowerStation
               || tileType == TileType.Anomaly2
               || tileType == TileType.SideQuest2
               || tileType == TileType.SimpleRegion2;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// World generation settings: the tile grid, zones, fixed tiles around the world centers,
/// regions and player start positions.
/// </summary>
public class WorldData : ScriptableObject
{
    /// <summary>
    /// Tiles that are always active together.
    /// </summary>
    [Serializable]
    public class Bundle
    {
        public string[] tiles;
    }

    public int width;
    public int height;
    /// <summary>
    /// Distance in tiles kept between regions.
    /// </summary>
    public int regionRange;
    /// <summary>
    /// Width in tiles of each zone ring around the first world center; zone 0 is the center.
    /// </summary>
    public int zoneWidth;
    public ZoneData[] zones;
    public Bundle[] bundles;

    public Index firstWorldCenter;
    public int firstWorldSize;
    public bool secondWorldEnabled;
    public Index secondWorldCenter;
    public int secondWorldSize;
    public Index secondWorldOffset;

    /// <summary>
    /// Start tile variants; generation places one of them.
    /// </summary>
    public TileData[] startTiles;
    public TileData[] customTiles;
    public TileData[] testTiles;

    public Direction[] startTilesDirections;
    public Vector3[] startPlayerPositions;
    public Vector3 hubStartPlayerPosition;

    /// <summary>
    /// Zone of a tile by its distance in tiles from the first world center (the larger of the
    /// two axes), capped at the last zone.
    /// </summary>
    public int GetZone(Index index)
    {
        int distance = Mathf.Max(Mathf.Abs(index.x - firstWorldCenter.x), Mathf.Abs(index.y - firstWorldCenter.y));
        return Mathf.Min(distance / zoneWidth, zones.Length - 1);
    }

    public TileData GetCenterTileData(string id)
    {
        return startTiles.Concat(customTiles).FirstOrDefault(t => t.id == id);
    }

    public IEnumerable<TileGenerationData> GenerateCustomTiles(int startTileIndex, System.Random random)
    {
        return new[] { startTiles[startTileIndex] }.Concat(customTiles).Select(t => Place(t, random));
    }

    public IEnumerable<TileGenerationData> GetnarateTestTiles(System.Random random)
    {
        return testTiles.Select(t => Place(t, random));
    }

    private TileGenerationData Place(TileData tile, System.Random random)
    {
        return new TileGenerationData
        {
            tileId = tile.id,
            index = (tile.secondWorld ? secondWorldCenter : firstWorldCenter) + tile.offset,
            dir = tile.direction.GenerateIfRandom(random)
        };
    }
}

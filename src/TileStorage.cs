/*
 * Builds the tile template table lazily on the first call and then serves it from a static field.
 * Each TileTemplate found among prefabs in the Tiles group is filed by its type. Each list is then
 * cut to region tiles, ordered by zone span ascending and sibling count descending.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Linq;

public static class TileStorage
{
    private static Dictionary<TileType, Dictionary<string, TileTemplate>> tiles;

    public static Dictionary<string, TileTemplate> GetAll(TileType type)
    {
        if (tiles == null)
        {
            tiles = new Dictionary<TileType, Dictionary<string, TileTemplate>>();
            foreach (TileType t in Enum.GetValues(typeof(TileType)))
            {
                tiles.Add(t, new Dictionary<string, TileTemplate>());
            }

            foreach (string id in PrefabStorage.GetGroupIds("Tiles"))
            {
                TileTemplate tile = PrefabStorage.Get(id).GetComponent<TileTemplate>();
                // Prefabs without a TileTemplate are skipped; a repeated id within one type would
                // make Add throw.
                if (tile)
                    tiles[tile.type].Add(id, tile);
            }

            foreach (TileType t in Enum.GetValues(typeof(TileType)))
            {
                tiles[t] = tiles[t].Where(tile => tile.Value.isRegion)
                    .OrderBy(tile => tile.Value.maxZone - tile.Value.minZone)
                    .ThenByDescending(tile => tile.Value.siblings.Count)
                    .ToDictionary(tile => tile.Key, tile => tile.Value);
            }
        }

        return tiles[type]; 
    }
}

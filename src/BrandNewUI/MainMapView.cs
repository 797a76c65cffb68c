using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    /// <summary>
    /// The big world map: the whole tile grid, one tile per world tile, with icons at their
    /// world positions (x, z). Tiles open as the player reveals them.
    /// </summary>
    public sealed class MainMapView : AbstractMapView
    {
        [SerializeField] private RectTransform m_IconsRoot;

        protected override void CreateTiles()
        {
            World world = Locator.World;
            int size = Mathf.RoundToInt(TileTemplate.size);
            m_TilesRoot.sizeDelta = new Vector2(world.WorldData.width, world.WorldData.height) * size;

            m_Tiles = new MapTileUI[world.WorldData.width, world.WorldData.height];
            for (int i = 0; i < m_Tiles.GetLength(0); i++)
            {
                for (int j = 0; j < m_Tiles.GetLength(1); j++)
                {
                    Index index = new Index(i, j);
                    MapTileUI tile = Instantiate(m_MapTilePrefab);
                    tile.Init(Player, MappingController, Locator, PlayerUIRoot);
                    tile.Setup(m_TilesRoot, index, world.GetDiretion(index), size, m_IconStorage.GetTileIcon(world.GetTileId(index)));
                    m_Tiles[i, j] = tile;
                }
            }

            OpenTiles(Locator.ObjectCreator.MapController.TilesForPlayer(Player.UID));
        }

        // The tiles are built while the map shows (a tile finds its image only in an active hierarchy); opened
        // while it is closed, they open when it shows.
        private void OnEnable()
        {
            if (Initialized)
                OpenTiles(Locator.ObjectCreator.MapController.TilesForPlayer(Player.UID));
        }

        private void OpenTiles(IEnumerable<Index> tiles)
        {
            if (!isActiveAndEnabled)
                return;
            MapTileUI[,] grid = Tiles;
            foreach (Index tile in tiles)
            {
                if (tile.x >= 0 && tile.x < grid.GetLength(0) && tile.y >= 0 && tile.y < grid.GetLength(1))
                    grid[tile.x, tile.y].Open();
            }
        }

        /// <summary>
        /// Only tiles opened by this player, or by no one in particular, are shown.
        /// </summary>
        protected override void OnTilesOpened(KeyValueStorage.UID openerUID, IEnumerable<Index> opened)
        {
            if (openerUID.IsValid && openerUID != Player.UID)
                return;

            base.OnTilesOpened(openerUID, opened);
            OpenTiles(opened);
        }

        protected override void SetupIcon(MapObjectData objectData, MapViewIcon icon, PlayerCharacter character = PlayerCharacter.None)
        {
            icon.Setup(false, m_IconsRoot, objectData, MapPosition(objectData), m_IconStorage, Vector2.zero,
                IconSize(objectData), m_PlayerColorStorage, character);
        }

        protected override void UpdateIcon(MapObjectData objectData, MapViewIcon icon, PlayerCharacter character = PlayerCharacter.None)
        {
            icon.UpdateView(m_IconsRoot, objectData, MapPosition(objectData), m_IconStorage, Vector2.zero,
                IconSize(objectData), m_PlayerColorStorage, character);
        }

        protected override void DismantleIcon(MapViewIcon icon)
        {
        }

        protected override void UpdateIconPosition(MapViewIcon icon)
        {
            icon.RectTransform.anchoredPosition = MapPosition(icon.MapObjData);
            icon.DistanceToPlayer = ToPlayer(icon.MapObjData).magnitude;
            UpdateIconVisibility(icon);
        }

        protected override void WasSelected(CustomSelectable s)
        {
        }

        private static Vector2 MapPosition(MapObjectData data)
        {
            return new Vector2(data.Position.x, data.Position.z);
        }

        /// <summary>
        /// Zones show their diameter in world units; marks and icons have their set sizes.
        /// </summary>
        private Vector2 IconSize(MapObjectData data)
        {
            if (data.ViewType == MapObjectViewType.Zone || data.ViewType == MapObjectViewType.ZoneWithDistance)
                return Vector2.one * data.ZoneRadius * 2;
            return Vector2.one * (data.Type == MapObjectType.CustomMark ? m_MarkSize : m_IconSize);
        }
    }
}

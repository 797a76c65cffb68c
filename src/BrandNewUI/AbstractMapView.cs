/*
 * Keeps a set of map icons in step with a map controller and decides whether each icon is shown.
 * OnInit subscribes to the controller's events and then replays the objects, death place and
 * custom marks that already exist. From then on, events create, update or destroy icons in two
 * dictionaries: one for map objects keyed by UID and one for custom marks keyed by character. Each
 * frame OnUpdate repositions every icon through abstract hooks. Derived views supply the tile grid
 * and the icon setup, update and placement, and combine the vertical, tile and quest checks
 * through UpdateIconVisibility.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using System.Linq;

namespace BrandNewUI
{
    public abstract class AbstractMapView : SelectableRootPlayerUIBehaviour
    {
        /// <summary>
        /// Height limit used by CheckVerticalDiffWithOther: for exits and types from Moon upward,
        /// an icon passes only when the absolute Y difference is below this value.
        /// </summary>
        [SerializeField, Range(1, 150)]
        protected float m_VerticalDiffCheckThreshold = 50.0f;
        [Range(4, 64)]
        [Header("Note that zone type icons use world space size"), SerializeField]
        protected float m_IconSize = 16.0f;
        [SerializeField, Range(4, 64)]
        protected float m_MarkSize = 16.0f;

        [SerializeField]
        protected MapIconStorage m_IconStorage;
        [SerializeField]
        protected PlayerColorStorage m_PlayerColorStorage;
        [SerializeField]
        protected MapViewIcon m_MapViewIcon;
        [SerializeField]
        protected MapViewIcon m_MapCustomMarkIcon;
        [SerializeField] protected RectTransform m_TilesRoot;
        [SerializeField] protected MapTileUI m_MapTilePrefab;

        /// <summary>
        /// Built lazily through Tiles by the derived CreateTiles.
        /// </summary>
        protected MapTileUI[,] m_Tiles;

        /// <summary>
        /// One icon per map object UID; CreateOrUpdateIcon adds to it and OnObjectDeleted removes
        /// from it, so a UID never holds two icons.
        /// </summary>
        protected Dictionary<KeyValueStorage.UID, MapViewIcon> m_CurrentIcons = new Dictionary<KeyValueStorage.UID, MapViewIcon>();
        /// <summary>
        /// At most one custom mark per character, kept separate from object icons so the two never
        /// collide on a key.
        /// </summary>
        protected Dictionary<PlayerCharacter, MapViewIcon> m_CurrentMarks = new Dictionary<PlayerCharacter, MapViewIcon>();
        /// <summary>
        /// Derived views decide how an icon looks and moves; the base class only decides when icons
        /// exist. SetupIcon runs once on creation and UpdateIcon on every later change.
        /// </summary>
        protected abstract void SetupIcon(MapObjectData mapObject, MapViewIcon icon, PlayerCharacter character = PlayerCharacter.None);
        protected abstract void UpdateIcon(MapObjectData mapObject, MapViewIcon icon, PlayerCharacter character = PlayerCharacter.None);
        protected abstract void DismantleIcon(MapViewIcon icon);
        protected abstract void UpdateIconPosition(MapViewIcon icon);
        protected abstract void CreateTiles();

        /// <summary>
        /// Returns an empty grid until the world is generated, then builds the tiles once on first
        /// access.
        /// </summary>
        public MapTileUI[,] Tiles
        {
            get
            {
                if (m_Tiles == null)
                {
                    m_Tiles = new MapTileUI[0, 0];
                }

                if (Locator.World.Generated && m_Tiles.Length == 0)
                {
                    CreateTiles();
                }

                return m_Tiles;
            }
        }

        public Dictionary<KeyValueStorage.UID, MapViewIcon>.ValueCollection CurrentIcons
        {
            get
            {
                return m_CurrentIcons.Values;
            }
        }

        public Dictionary<PlayerCharacter, MapViewIcon>.ValueCollection CurrentMarks
        {
            get
            {
                return m_CurrentMarks.Values;
            }
        }

        #region LifeCycle
        /// <summary>
        /// Subscribes before replaying current state, so icons exist for everything already known
        /// when the view opens. Events that arrive later go through the same handlers.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();

            MapController mapController = Locator.ObjectCreator.MapController;

            mapController.ObjectUpdated += OnObjectUpdated;
            mapController.ObjectDeleted += OnObjectDeleted;
            mapController.DeathPlacesUpdated += OnDeathPlacesUpdated;
            mapController.MarkUpdated += OnMarkUpdated;
            mapController.MarkDeleted += OnMarkDeleted;
            mapController.MapObjectsChangedType += OnMapObjectChangedType;
            mapController.TilesOpened += OnTilesOpened;

            foreach (MapObjectData mapObject in mapController.Objects())
            {
                OnObjectUpdated(mapObject.UID);
            }

            // The death place is replayed only for the local player, matching the filter in
            // OnDeathPlacesUpdated.
            OnDeathPlacesUpdated(Player.UID);

            foreach (KeyValuePair<PlayerCharacter, MapObjectData> mark in mapController.GetCustomMarks())
            {
                OnMarkUpdated(mark.Key);
            }
        }

        /// <summary>
        /// The null check lets teardown run even when the locator or object creator is already
        /// gone; in that case no handlers are removed.
        /// </summary>
        protected override void OnUninit()
        {
            base.OnUninit();

            if (Locator != null && Locator.ObjectCreator != null)
            {
                Locator.ObjectCreator.MapController.ObjectUpdated -= OnObjectUpdated;
                Locator.ObjectCreator.MapController.ObjectDeleted -= OnObjectDeleted;
                Locator.ObjectCreator.MapController.DeathPlacesUpdated -= OnDeathPlacesUpdated;
                Locator.ObjectCreator.MapController.MarkUpdated -= OnMarkUpdated;
                Locator.ObjectCreator.MapController.MarkDeleted -= OnMarkDeleted;
                Locator.ObjectCreator.MapController.MapObjectsChangedType -= OnMapObjectChangedType;
                Locator.ObjectCreator.MapController.TilesOpened -= OnTilesOpened;
            }
        }

        /// <summary>
        /// Positions are recomputed every frame for both icons and marks, because the player and
        /// the objects can move between events.
        /// </summary>
        protected override void OnUpdate()
        {
            foreach (MapViewIcon icon in m_CurrentIcons.Values)
            {
                UpdateIconPosition(icon);
            }

            foreach (MapViewIcon mark in m_CurrentMarks.Values)
            {
                UpdateIconPosition(mark);
            }
        }

        #endregion LifeCycle

        /// <summary>
        /// Refreshes only icons that already exist. Objects that have no icon yet are not created
        /// here.
        /// </summary>
        private void OnMapObjectChangedType()
        {
            foreach (MapObjectData mapObject in Locator.ObjectCreator.MapController.Objects())
            {
                if (m_CurrentIcons.ContainsKey(mapObject.UID))
                {
                    UpdateIcon(mapObject, m_CurrentIcons[mapObject.UID]);
                }
            }
        }

        /// <summary>
        /// The cast requires that the controller passes a HashSet, which keeps each lookup fast.
        /// Every object on a newly opened tile gets an icon, whatever its type.
        /// </summary>
        protected virtual void OnTilesOpened(KeyValueStorage.UID openerUID, IEnumerable<Index> opened)
        {
            HashSet<Index> hashedOpenedTiles = (HashSet<Index>)opened;

            foreach(MapObjectData mapObjectData in Locator.ObjectCreator.MapController.Objects())
            {
                if (hashedOpenedTiles.Contains(Index.FromCode(mapObjectData.TileCode)))
                {
                    CreateOrUpdateIcon(mapObjectData);
                }
            }
        }

        /// <summary>
        /// DismantleIcon runs before Destroy so the derived view can release its hold on the icon
        /// while it is still alive. The entry is then removed so a later update for the same UID
        /// builds a new icon.
        /// </summary>
        protected virtual void OnObjectDeleted(KeyValueStorage.UID uid)
        {
            if (m_CurrentIcons.ContainsKey(uid))
            {
                DismantleIcon(m_CurrentIcons[uid]);
                m_CurrentIcons[uid].Destroy();
                m_CurrentIcons.Remove(uid);
            }
        }

        protected virtual void OnMarkDeleted(PlayerCharacter character)
        {
            if (m_CurrentMarks.ContainsKey(character))
            {
                DismantleIcon(m_CurrentMarks[character]);
                m_CurrentMarks[character].Destroy();
                m_CurrentMarks.Remove(character);
            }
        }

        /// <summary>
        /// A null mark means the controller has nothing for that character, so nothing is created.
        /// </summary>
        private void OnMarkUpdated(PlayerCharacter player)
        {
            var mark = Locator.ObjectCreator.MapController.GetMark(player);
            if (mark == null) return;
            CreateOrUpdateMark(player, mark);
        }

        /// <summary>
        /// Death places of other players are ignored.
        /// </summary>
        private void OnDeathPlacesUpdated(KeyValueStorage.UID ownerUID)
        {
            if (ownerUID != Player.UID) return;

            var mapObjectData = Locator.ObjectCreator.MapController.GetPlayerDeathPlace(Player.UID);
            if (mapObjectData != null)
            {
                CreateOrUpdateIcon(mapObjectData);
            }
        }

        /// <summary>
        /// An object on a tile the player has not opened gets no icon, unless its type is always
        /// shown. It appears later, when OnTilesOpened reports its tile.
        /// </summary>
        protected virtual void OnObjectUpdated(KeyValueStorage.UID changedUID)
        {
            MapController mapController = Locator.ObjectCreator.MapController;
            MapObjectData mapObjectData = mapController.GetByUID(changedUID);

            if (mapObjectData == null) return;

            if (mapController.IsTileOpenedForPlayer(Player.UID, Index.FromCode(mapObjectData.TileCode)) || ShowOnClosedTiles(mapObjectData.Type))
            {
                CreateOrUpdateIcon(mapObjectData);
            }
        }

        /// <summary>
        /// New icons are created, initialised, set up and then registered. Existing icons are
        /// updated, and the image is chosen afterwards.
        /// </summary>
        protected virtual void CreateOrUpdateIcon(MapObjectData mapObjectData)
        {
            if (!m_CurrentIcons.ContainsKey(mapObjectData.UID))
            {
                MapViewIcon icon = Instantiate(m_MapViewIcon);
                icon.Init(Player, MappingController, Locator, PlayerUIRoot);
                SetupIcon(mapObjectData, icon);
                m_CurrentIcons.Add(mapObjectData.UID, icon);
            }
            else
            {
                UpdateIcon(mapObjectData, m_CurrentIcons[mapObjectData.UID]);

                var tracked = Locator.ObjectCreator.MapController.TrackedObject;

                // An exit whose height differs from the tracked object by at least the threshold
                // shows the tracked object's image instead of its own. For example, with a
                // threshold of 50 and exit and target 60 apart, the exit shows the target's type.
                if (m_CurrentIcons[mapObjectData.UID].Type == MapObjectType.Exit && tracked != null && !CheckVerticalDiffWithOther(m_CurrentIcons[mapObjectData.UID], tracked.Position))
                {
                    m_CurrentIcons[mapObjectData.UID].UpdateImageIcon(tracked.Type);
                }
                else
                {
                    m_CurrentIcons[mapObjectData.UID].UpdateImageIcon(mapObjectData.Type);
                }
            }
        }

        /// <summary>
        /// Mirrors CreateOrUpdateIcon for custom marks, but passes the character so the setup can
        /// tell the marks apart.
        /// </summary>
        protected virtual void CreateOrUpdateMark(PlayerCharacter character, MapObjectData mapObjectData)
        {
			MapViewIcon icon = null;
			if(!m_CurrentMarks.TryGetValue(character, out icon))
            {
                icon = Instantiate(m_MapCustomMarkIcon);
                icon.Init(Player, MappingController, Locator, PlayerUIRoot);
				SetupIcon(mapObjectData, icon, character);
                m_CurrentMarks.Add(character, icon);
            }
            else
            {
                UpdateIcon(mapObjectData, m_CurrentMarks[character], character);
            }
        }

        /// <summary>
        /// Depends on the order of the MapObjectType enum: every type up to Town, CustomMark, and
        /// every type from Moon on are shown even on tiles the player has not opened.
        /// </summary>
        private bool ShowOnClosedTiles(MapObjectType type)
        {
            if (type <= MapObjectType.Town || (type == MapObjectType.CustomMark) || type >= MapObjectType.Moon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Projects the offset onto the horizontal XZ plane. For example, an object at (10,5,3)
        /// with the player at (4,0,1) gives (6,2).
        /// </summary>
        protected Vector2 ToPlayer(MapObjectData data)
        {
            Vector3 position = data.Position - Player.Position;
            return new Vector2(position.x, position.z);
        }

        protected bool CheckVerticalDiffDependency(MapViewIcon icon)
        {
            return CheckVerticalDiffWithOther(icon, Player.Position);
        }

        /// <summary>
        /// Because &amp;&amp; binds before ||, types other than Exit that are below Moon always
        /// pass. Exits and types from Moon upward pass only when the vertical gap is below the
        /// threshold.
        /// </summary>
        protected bool CheckVerticalDiffWithOther(MapViewIcon icon, Vector3 otherPosition)
        {
            return icon.Type != MapObjectType.Exit && icon.Type < MapObjectType.Moon || (Mathf.Abs(otherPosition.y - icon.MapObjData.Position.y) < m_VerticalDiffCheckThreshold);
        }

        private Dictionary<ushort, HashSet<ushort>> m_TileCodes;
        /// <summary>
        /// Built on first use. Every tile code in a bundle maps to the same shared set of that
        /// bundle's codes, so one lookup gives the whole bundle. A code listed in two bundles keeps
        /// the later bundle.
        /// </summary>
        private Dictionary<ushort, HashSet<ushort>> TileCodes
        {
            get
            {
                if (m_TileCodes == null)
                {
                    m_TileCodes = new Dictionary<ushort, HashSet<ushort>>();

                    var indexesArray = Locator.WorldData.bundles.Select(x => x.tiles).ToList();
                    foreach (var indexes in indexesArray)
                    {
                        var currentBundle = new HashSet<ushort>(Array.ConvertAll(indexes, Locator.World.GetIndexByTileId).Select(i => i.ToCode()));
                        foreach (ushort code in currentBundle)
                        {
                            m_TileCodes[code] = currentBundle;
                        }
                    }
                }

                return m_TileCodes;
            }
        }

        /// <summary>
        /// ShowAlways, and any dependency type not listed here, returns true. A tile that is in no
        /// bundle counts as a bundle of its own.
        /// </summary>
        protected bool CheckTileDependency(MapViewIcon icon)
        {
            switch (icon.MapObjData.TileDependency)
            {
                case MapObjectTileDependencyType.ShowAlways:
                    {
                        break;
                    }
                // Shown only while the player stands on a tile of the same bundle as the icon.
                case MapObjectTileDependencyType.ShowIfPlayerInBundle:
                    {
                        HashSet<ushort> tileCodes;
                        if (TileCodes.TryGetValue(icon.MapObjData.TileCode, out tileCodes))
                        {
                            return tileCodes.Contains(Player.Identity.TileCode);
                        }
                        else
                        {
                            return Player.Identity.TileCode == icon.MapObjData.TileCode;
                        }
                    }
                case MapObjectTileDependencyType.ShowIfPlayerOutsideBundle:
                    {
                        // A default quest icon stays visible whenever no quest is tracked or a
                        // different quest is tracked. Otherwise it falls through to the bundle
                        // test below.
                        if (icon.MapObjData.Type == MapObjectType.MainQuest ||
                            icon.MapObjData.Type == MapObjectType.SideQuest ||
                            icon.MapObjData.Type == MapObjectType.MainQuestTask ||
                            icon.MapObjData.Type == MapObjectType.SideQuestTask)
                        {
                            if (icon.MapObjData.DefaultIcon)
                            {
                                Quest trackedQuest;
                                trackedQuest = Locator.QuestSystem.TrackedQuest;

                                if (trackedQuest == null)
                                    return true;
                                else
                                    if (trackedQuest.ID != icon.MapObjData.QuestID) return true;
                            }
                        }

                        // Shown only while the player is outside the icon's bundle, the reverse of
                        // ShowIfPlayerInBundle.
                        HashSet<ushort> tileCodes;

                        if (TileCodes.TryGetValue(icon.MapObjData.TileCode, out tileCodes))
                        {
                            return !tileCodes.Contains(Player.Identity.TileCode);
                        }
                        else
                        {
                            return Player.Identity.TileCode != icon.MapObjData.TileCode;
                        }
                    }
            }

            return true;
        }


        /// <summary>
        /// Only applies to quest types; all other types pass. A quest icon passes when it belongs
        /// to the tracked quest's current step, or when it is a default icon.
        /// </summary>
        protected bool CheckQuestDependency(MapViewIcon icon)
        {
            if (icon.Type != MapObjectType.MainQuest && icon.Type != MapObjectType.SideQuest && icon.Type != MapObjectType.MainQuestTask && icon.Type != MapObjectType.SideQuestTask)
                return true;

            Quest trackedQuest = Locator.QuestSystem.TrackedQuest;
            return (trackedQuest != null &&
                    icon.MapObjData.QuestID == trackedQuest.ID &&
                    icon.MapObjData.QuestStepID == trackedQuest.GetCurrentStep()?.ID)
                    ||
                    icon.MapObjData.DefaultIcon;
        }

        /// <summary>
        /// The checks are short-circuited, so the tile and quest checks are not evaluated once the
        /// vertical check fails.
        /// </summary>
        protected void UpdateIconVisibility(MapViewIcon icon)
        {
            // Enable or disable visibility of icon here
            icon.gameObject.SetActive(CheckVerticalDiffDependency(icon) && CheckTileDependency(icon) && CheckQuestDependency(icon));
        }
    }
}

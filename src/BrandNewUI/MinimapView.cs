/*
 * Draws a player-centred minimap that turns with the camera. It builds a tile grid from world
 * data, slides the tile root so the player's position lines up with it, and lays out map icons
 * relative to the player. Awake hides the object; OnInit initialises the child components,
 * subscribes to camera angle changes and shows it again. Each OnUpdate then eases the rotation
 * toward the camera angle, pins clamped icons to a border and repositions the tiles. Icons go
 * under a masked root, under a clamped root whose children are held on the border, or under an
 * optional root for the player's own icon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
    public sealed class MinimapView : AbstractMapView
    {
        [SerializeField] private BadConnectionMessage m_BadConnectionMessage;
        [SerializeField] private MinimapTileMask m_MinimapTileMask;
        
        [SerializeField] private RectTransform m_MaskedIconsRoot;
        
        [SerializeField] private RectTransform m_ClampedIconsRoot;
        
        [SerializeField] private RectTransform m_PlayerIconsRoot;
        
        [SerializeField] private RectTransform[] m_RotationPivots;

        [SerializeField] private RectTransform m_ClampedIconsBorder;
        /// <summary>
        /// Multiplier used for the tile root's scale, the icon offsets and the zone sizes; the
        /// inspector limits it to the range 1 to 10.
        /// </summary>
        [SerializeField, Range(1, 10)] private float m_Scale;

        /// <summary>
        /// Angle from the latest camera change event. m_CurrentAngle eases toward it, and
        /// m_RotationVelocity carries SmoothDampAngle's velocity from one frame to the next.
        /// </summary>
        private float m_TargetAngle;
        private float m_CurrentAngle;
        private float m_RotationVelocity;
        
        [SerializeField] private RectTransform m_DottedLine;
        
        [SerializeField] private RectTransform m_RotateTilesRoot;
        protected override void CreateTiles()
        {
            var world = Locator.World;
            
            // Root size is the grid size times the tile size, before the m_Scale local scale
            // applies; for example, a 40 by 30 grid with size 50 gives 2000 by 1500.
            m_TilesRoot.sizeDelta = new Vector2(world.WorldData.width, world.WorldData.height) * TileTemplate.size;
            m_TilesRoot.localScale = new Vector3(m_Scale, m_Scale, 0);
                
            m_Tiles = new MapTileUI[world.WorldData.width, world.WorldData.height];
            for (var i = 0; i < Tiles.GetLength(0); i++)
            {
                for (var j = 0; j < Tiles.GetLength(1); j++)
                {                        
                    var index = new Index(i, j);
                    var mapTileId = world.GetTileId(index);
                    var direction = world.GetDiretion(index);

                    var mapTileUI = Instantiate(m_MapTilePrefab);
                    mapTileUI.Init(Player, MappingController, Locator, PlayerUIRoot);
                    mapTileUI.Setup(m_TilesRoot, new Index(i, j), direction, Mathf.RoundToInt(TileTemplate.size), m_IconStorage.GetTileIcon(mapTileId));

                    // Each new tile moves to the front of its sibling list, so it is drawn before
                    // the tiles created earlier.
                    mapTileUI.transform.SetAsFirstSibling();
                        
                    Tiles[i, j] = mapTileUI;
                }
            }
            
            // Moves the dotted line to the end of its sibling list, so it draws after its
            // siblings.
            m_DottedLine.SetAsLastSibling();
            
            // Opens the tiles already known to this player. Any exception, such as one from a
            // coordinate outside the grid, is swallowed so the remaining tiles still open.
            foreach (var tile in Locator.ObjectCreator.MapController.TilesForPlayer(Player.UID))
            {
                try
                {
                    Tiles[tile.x, tile.y].Open();
                }
                catch {}
            }
        }

        /// <summary>
        /// Re-opens every tile the map controller lists for this player, the same way CreateTiles
        /// does, without creating tiles again.
        /// </summary>
        private void RebuildTiles()
        {
            foreach (var tile in Locator.ObjectCreator.MapController.TilesForPlayer(Player.UID))
            {
                try
                {
                    Tiles[tile.x, tile.y].Open();
                }
                catch {}
            }
        }

        protected override void OnTilesOpened(KeyValueStorage.UID openerUID, IEnumerable<Index> opened)
        {
            // Openings by another valid player are ignored. Events with an invalid opener id still
            // pass, so they open tiles here too.
            if (openerUID.IsValid && openerUID != Player.UID)
                return;
            
            base.OnTilesOpened(openerUID, opened);
            
            foreach (var tile in opened)
            {
                try
                {
                    Tiles[tile.x, tile.y].Open();
                }
                catch {}
            }
        }

        private void UpdateTilesPosition()
        {
            if (Tiles.Length == 0)
            {
                RebuildTiles();
            }
            
            var pos = Player.Position;

            // When the player is below the vertical threshold or in the Summer environment, the
            // whole rotating tile layer is hidden and is not moved.
            if (pos.y < -m_VerticalDiffCheckThreshold || Player.Environment == PlayerEnv.Summer)
            {
                m_RotateTilesRoot.gameObject.SetActive(false);
                return;
            }

            if (!m_RotateTilesRoot.gameObject.activeSelf)
            {
                m_RotateTilesRoot.gameObject.SetActive(true);
            }
            
            //Смещение в пикселях на мини карте
            var offsetX = - pos.x + m_TilesRoot.rect.width / 2;
            var offsetY = - pos.z + m_TilesRoot.rect.height / 2;
            
            // The offset is minus the player's ground x and z, plus half of the root's size, then
            // multiplied by m_Scale. For example, width 2000 and x 300 give offsetX 700, which
            // becomes 1400 at scale 2.
            m_TilesRoot.anchoredPosition = new Vector3(offsetX * m_Scale, offsetY * m_Scale);
        }

        private void Awake()
        {
            // Keeps the minimap hidden until OnInit activates it.
            gameObject.SetActive(false);
        }
        
        protected override void OnInit()
        {
            base.OnInit();

            m_BadConnectionMessage.Init(Player, MappingController, Locator, PlayerUIRoot);
            
            Player.CameraAngleChanged += OnCameraAngleChanged;

            m_MinimapTileMask.Init(Player, MappingController, Locator, PlayerUIRoot);
            
            gameObject.SetActive(true);

            // The current angle starts equal to the target, so the minimap opens already facing
            // the camera instead of turning into place.
            m_TargetAngle = Player.CameraAngle;
            m_CurrentAngle = m_TargetAngle;

            RebuildTiles();
            
            // One immediate update and a refresh of the player's own object lay out the view in
            // the same call that activates it.
            OnUpdate();
            OnObjectUpdated(Player.UID);
        }

        protected override void OnUninit()
        {
            base.OnUninit();
            
            Player.CameraAngleChanged -= OnCameraAngleChanged;
        }

        private void OnCameraAngleChanged(float angle)
        {
            m_TargetAngle = angle;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            UpdateRotation();
            ClampIcons();
            
            UpdateTilesPosition();
        }

        private void UpdateRotation()
        {
            // When within 0.1 degrees of the target, nothing is rotated. DeltaAngle takes the
            // short way round: from 350 to 10 is 20 degrees, not -340.
            if (Mathf.Abs(Mathf.DeltaAngle(m_CurrentAngle, m_TargetAngle)) < 0.1f)
            {
                return;
            }

            // 0.3 is the approximate time in seconds to reach the target.
            m_CurrentAngle = Mathf.SmoothDampAngle(m_CurrentAngle, m_TargetAngle, ref m_RotationVelocity, 0.3f);
            m_RotateTilesRoot.localRotation = Quaternion.AngleAxis(m_CurrentAngle, Vector3.forward);
            
            foreach (var t in m_RotationPivots)
            {
                t.localRotation = Quaternion.AngleAxis(m_CurrentAngle, Vector3.forward);
                
                // Direct children of each pivot are reset to identity world rotation, so their
                // icons stay upright while the pivot turns.
                foreach (RectTransform tr in t)
                {
                    tr.rotation = Quaternion.identity;
                }
            }
        }
    
        /// <summary>
        /// Only active children of the clamped root are clamped.
        /// </summary>
        private void ClampIcons()
        {
            foreach (RectTransform icon in m_ClampedIconsRoot)
            {
                if (icon.gameObject.activeSelf)
                {
                    ClampIcon(icon);
                }
            }
        }

        private void ClampIcon(RectTransform t)
        {
            // The icon's position is rotated into the border's frame before the test, and rotated
            // back by the opposite angle at the end.
            var position = Quaternion.AngleAxis(m_CurrentAngle, Vector3.forward) * t.localPosition;

            var rect = m_ClampedIconsBorder.rect;
            if (!rect.Contains(position))
            {
                if (position != Vector3.zero)
                {
                    // Dividing by the larger absolute coordinate sets that coordinate to ±1, and
                    // the next line maps the range [-1, 1] onto the border rect. For example, with
                    // a border centred at zero and sized 200 by 100, (300, 50) becomes (1, 0.167)
                    // and then (100, 8.3), on the right edge. A zero vector is not divided and
                    // lands on the rect's centre.
                    position /= Mathf.Max(Mathf.Abs(position.x), Mathf.Abs(position.y));
                }
                position = rect.center + Vector2.Scale(rect.size, position * 0.5f);
            }
            
            t.localPosition = Quaternion.AngleAxis(-m_CurrentAngle, Vector3.forward) * position;
        }

        protected override void SetupIcon(MapObjectData objectData, MapViewIcon icon,
            PlayerCharacter character = PlayerCharacter.None)
        {
            // Clamped view types go under the clamped root and all others under the masked root;
            // the checks below can override this choice.
            var rectTransform = (objectData.ViewType == MapObjectViewType.IconClamped || objectData.ViewType == MapObjectViewType.IconClampedWithDistance)
                ? m_ClampedIconsRoot
                : m_MaskedIconsRoot;
            
            // A shelter is clamped only when it is the player's own shelter; any other shelter is
            // masked, whatever its view type. Workshops follow the same rule.
            if (objectData.Type == MapObjectType.Shelter)
            {
                var shelter = Player.Buildings.ShelterInfo;
                if (shelter == null || shelter.UID != objectData.UID)
                {
                    rectTransform = m_MaskedIconsRoot;
                }
                else
                {
                    rectTransform = m_ClampedIconsRoot;
                }
            }
            else if (objectData.Type == MapObjectType.Workshop)
            {
                var workshop = Player.Buildings.WorkshopInfo;
                if (workshop == null || workshop.UID != objectData.UID)
                {
                    rectTransform = m_MaskedIconsRoot;
                }
                else
                {
                    rectTransform = m_ClampedIconsRoot;
                }
            }
            else if (objectData.Type == MapObjectType.Player && objectData.UID == Player.UID &&
                     m_PlayerIconsRoot != null)
            {
                // The player's own icon goes under its dedicated root when one is assigned.
                rectTransform = m_PlayerIconsRoot;
            }

            // Custom marks use the mark size and other icons use the icon size. Zones are sized to
            // their diameter, ZoneRadius times 2, scaled by m_Scale like positions.
            var size = (objectData.Type == MapObjectType.CustomMark) ? m_MarkSize : m_IconSize;
            
            if (objectData.ViewType == MapObjectViewType.Zone ||
                objectData.ViewType == MapObjectViewType.ZoneWithDistance)
            {
                size = objectData.ZoneRadius * 2 * m_Scale;
            }

            // The icon is offset from the player by ToPlayer times m_Scale and pivoted at its
            // centre.
            icon.Setup(true,
                rectTransform,
                objectData,
                ToPlayer(objectData) * m_Scale, m_IconStorage,
                Vector2.one * 0.5f,
                Vector2.one * size,
                m_PlayerColorStorage,
                character);
            
            // Players and custom marks move to the end of their parent's children, so they draw
            // above the other icons there.
            if (objectData.Type == MapObjectType.Player ||
                objectData.Type == MapObjectType.CustomMark)
            {
                icon.RectTransform.SetAsLastSibling();
            }
        }

        protected override void UpdateIcon(MapObjectData objectData, MapViewIcon icon,
            PlayerCharacter character = PlayerCharacter.None)
        {
            // The parent and size are chosen exactly as in SetupIcon.
            var rectTransform = (objectData.ViewType == MapObjectViewType.IconClamped ||
                              objectData.ViewType == MapObjectViewType.IconClampedWithDistance)
                ? m_ClampedIconsRoot
                : m_MaskedIconsRoot;
            
            if (objectData.Type == MapObjectType.Shelter)
            {
                var shelter = Player.Buildings.ShelterInfo;
                if (shelter == null || shelter.UID != objectData.UID)
                {
                    rectTransform = m_MaskedIconsRoot;
                }
                else
                {
                    rectTransform = m_ClampedIconsRoot;
                }
            }
            else if (objectData.Type == MapObjectType.Workshop)
            {
                var workshop = Player.Buildings.WorkshopInfo;
                if (workshop == null || workshop.UID != objectData.UID)
                {
                    rectTransform = m_MaskedIconsRoot;
                }
                else
                {
                    rectTransform = m_ClampedIconsRoot;
                }
            }
            else if (objectData.Type == MapObjectType.Player && objectData.UID == Player.UID &&
                     m_PlayerIconsRoot != null)
            {
                rectTransform = m_PlayerIconsRoot;
            }

            var size = (objectData.Type == MapObjectType.CustomMark) ? m_MarkSize : m_IconSize;
            
            if (objectData.ViewType == MapObjectViewType.Zone ||
                objectData.ViewType == MapObjectViewType.ZoneWithDistance)
            {
                size = objectData.ZoneRadius * 2 * m_Scale;
            }
            
            icon.UpdateView(rectTransform,
                objectData, ToPlayer(objectData) * m_Scale,
                m_IconStorage, Vector2.one * 0.5f,
                Vector2.one * size,
                m_PlayerColorStorage,
                character);
            
            if (objectData.Type == MapObjectType.Player ||
                objectData.Type == MapObjectType.CustomMark)
            {
                icon.RectTransform.SetAsLastSibling();
            }
            
            // Clamped icons are pinned to the border immediately, instead of waiting for the next
            // ClampIcons pass.
            if (rectTransform == m_ClampedIconsRoot)
            {
                ClampIcon(icon.RectTransform);
            }
        }

        protected override void DismantleIcon(MapViewIcon icon)
        {
        }

        protected override void UpdateIconPosition(MapViewIcon icon)
        {
            // The player's own icon stays at the origin, because the tile root moves around the
            // player.
            if (icon.MapObjData.UID == Player.UID)
            {
                icon.RectTransform.anchoredPosition = Vector2.zero;
                return;
            }
            
            var diff = ToPlayer(icon.MapObjData);

            // Distance is measured before scaling, in the units ToPlayer returns; only the
            // on-screen offset is multiplied by m_Scale.
            icon.DistanceToPlayer = diff.magnitude;
            icon.RectTransform.anchoredPosition = diff * m_Scale;
            
            UpdateIconVisibility(icon);
        }

        protected override void WasSelected(CustomSelectable s)
        {
            //not interactable
        }
    }
}

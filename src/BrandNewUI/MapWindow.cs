using UnityEngine;

namespace BrandNewUI
{
    /// <summary>
    /// The world map window (WindowType.Map): the main map view, its legend and the marker placer. A right click on the
    /// map puts the player's custom mark there; the MapController keeps one mark per character, and every map view
    /// (this one and the minimap) shows it.
    /// </summary>
    public class MapWindow : PlayerUIBehaviour
    {
        [SerializeField] private MainMapView m_MapView;
        [SerializeField] private MapLegendWindow m_Legend;
        [SerializeField] private NewMarkerPlacer m_MarkerPlacer;
        [SerializeField] private MapIconStorage m_IconStorage;

        private IWindow m_Window;

        private IWindow Window
        {
            get
            {
                if (m_Window == null)
                    m_Window = GetComponent<IWindow>();

                return m_Window;
            }
        }

        protected override void OnInit()
        {
            m_MapView.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_Legend.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_MarkerPlacer.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_Legend.Setup(m_IconStorage);

            m_MarkerPlacer.MarkAdded += OnMarkAdded;
            Window.Opened += OnWindowOpened;
        }

        protected override void OnUninit()
        {
            m_MarkerPlacer.MarkAdded -= OnMarkAdded;
            Window.Opened -= OnWindowOpened;
        }

        protected override void OnUpdate()
        {
        }

        private void OnWindowOpened()
        {
            m_Legend.UpdateView();
            m_Legend.Open();
        }

        /// <summary>
        /// The map's content is laid out in world units (x, z), so the clicked point is the mark's world position.
        /// </summary>
        private void OnMarkAdded(Vector2 point)
        {
            Vector3 position = new Vector3(point.x, 0f, point.y);
            Locator.ObjectCreator.MapController.RegisterOrUpdateCustomMapMark(new MapObjectData
            {
                Position = position,
                Type = MapObjectType.CustomMark,
                ViewType = MapObjectViewType.IconClampedWithDistance,
                TileDependency = MapObjectTileDependencyType.ShowAlways,
                QuestID = "",
                QuestStepID = "",
                TileCode = TileTemplate.GetIndex(position).ToCode(),
            }, Player.Character);
        }
    }
}

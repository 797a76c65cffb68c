/*
 * Builds and drives the in-game map UI. At Start, MapCreator creates a GameMap grid of MapTile
 * objects sized to the current World, keeps it hidden, and shows it and focuses on the player in
 * OpenMapWindow. IconsCreator places player-character and death-place icons in a container,
 * converting world positions to map-local ones. ContentParameters sizes its RectTransform to the
 * whole tile grid. Both read MapCreator.instance, which is set in MapCreator.Awake; map width and
 * height stay zero until MapCreator.Start has built the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace WildMap
{
    /// <summary>
    /// Resizes its RectTransform at Start so it spans every tile of the current world.
    /// </summary>
    public class ContentParameters : MonoBehaviour {
        RectTransform m_RectTransform; 

        void Start()
        {
            m_RectTransform = GetComponent<RectTransform>();
            SetSize();
        }

        void SetSize()
        {
            // Both axes use tileWidth, which is tile width plus horizontal grid spacing. For
            // example, width 100 with spacing 4 on a 30x20 world gives 3120 by 2080.
            var tileSize = MapCreator.instance.tileWidth;
            m_RectTransform.sizeDelta = new Vector2(tileSize * World.current.Width, tileSize * World.current.Height);
        }
    }

    /// <summary>
    /// Представляет карту.
    /// </summary>
    public class GameMap
    {
        int horizontalCount;
        int verticalCount;

        /// <summary>
        /// Тайлы карты.
        /// </summary>
        List<List<MapTile>> m_MapTiles;

        /// <param name="horizontalCount">Горизонтельное количество</param>
        /// <param name="verticalCount">Вертикальное количество</param>
        public GameMap(int horizontalCount, int verticalCount)
        {
            this.horizontalCount = horizontalCount;
            this.verticalCount = verticalCount;
            m_MapTiles = new List<List<MapTile>>();

            // Outer list indexed by i (horizontal), inner by j (vertical). Every slot starts null
            // so MapCreator can fill it.
            for (int i = 0; i < horizontalCount; i++)
            {
                m_MapTiles.Add(new List<MapTile>());
                for (int j = 0; j < verticalCount; j++)
                    m_MapTiles[i].Add(null);
            }
        }

        /// <summary>
        /// Горизонтальное количество.
        /// </summary>
        public int HorizontalCount
        {
            get { return horizontalCount; }
        }

        /// <summary>
        /// Вертикальное количество
        /// </summary>
        public int VerticalCount
        {
            get { return verticalCount; }
        }

        /// <summary>
        /// Плитка карты.
        /// </summary>
        /// <value>Плитка карты.</value>
        public MapTile this[int i, int j]
        {
            get
            {
                // Any exception, including an out-of-range index, is caught. The getter logs and
                // returns null, and the setter logs and drops the value.
                try
                {
                    return m_MapTiles[i][j];
                }
                catch
                {
                    Debug.LogError("GameMap Index Error");
                    return null;
                }
            }

            set
            {
                try
                {
                    m_MapTiles[i][j] = value;
                }
                catch
                {
                    Debug.LogError("GameMap Index Error");
                }
            }
        }

        /// <summary>
        /// Прячет карту.
        /// </summary>
        public void Hide()
        {
            // Expects every slot to hold a tile, as CreateMap ensures before its own Hide call;
            // Show has the same precondition.
            foreach (var row in m_MapTiles)
            {
                foreach (var tile in row)
                {
                    tile.image.enabled = false;
                }
            }
        }

        /// <summary>
        /// Показывает карту.
        /// </summary>
        public void Show()
        {
            foreach (var row in m_MapTiles)
            {
                foreach (var tile in row)
                {
                    tile.image.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Singleton set in Awake. At Start it creates hidden icons for the player characters and keeps
    /// every icon it makes in m_TObjects for lookup and removal.
    /// </summary>
    public class IconsCreator : MonoBehaviour {

        const string kDeathPlaceId = "DeathPlace";

        InfoIcon m_deathPlaceIcon;

        Vector3 l_PlayerPos;

        public static IconsCreator instance { get; private set; }

        void Awake() {
            instance = this;
        }

        void Start() {
            CreateCharacterIcons();
        }

        [SerializeField]
        GameObject m_IconsContainer;

        public GameObject iconsContainer { get { return m_IconsContainer; } }

        public List<TObject> tObjects { get { return m_TObjects; } }

        List<TObject> m_TObjects = new List<TObject>();

        public void CreateCharacterIcons() {

            Sprite playerSprite = Singleton<MapSpritesData>.GetInstance().playerSprite;

            // Each PlayerCharacter value except None gets an icon, named by the value's string, at
            // zero and inactive, scaled by MapFocus.IconsScale.
            foreach (PlayerCharacter playerCharacter in System.Enum.GetValues(typeof(PlayerCharacter))) {

                if (playerCharacter == PlayerCharacter.None)
                    continue;

                PlayerIcon pl = new PlayerIcon(playerCharacter.ToString(), Vector3.zero, m_IconsContainer.transform, playerSprite);

                pl.mapObject.transform.localScale = MapCreator.instance.MapFocus.IconsScale;

                pl.mapObject.SetActive(false);

                m_TObjects.Add(pl);
            }
        }

        Vector3 m_deathPosition;

        public Vector3 DeathPosition { get { return m_deathPosition; } }

        public InfoIcon DeathPlaceIcon { get { return m_deathPlaceIcon; } }

        /// <summary>
        /// Called again, it only moves the existing child named kDeathPlaceId. Otherwise it creates
        /// the icon, sets localized text and registers it. UpdateDeathIconPosition needs an icon
        /// created here first.
        /// </summary>
        public void CreatePlayerDeathIcon(Vector3 deathPosition) {

            m_deathPosition = deathPosition;

            Transform deathTransform = m_IconsContainer.transform.Find(kDeathPlaceId);

            if (deathTransform == null) {

                Sprite sprite = Singleton<MapSpritesData>.GetInstance().DeathPlaceSprite;
                m_deathPlaceIcon = new PlayerIcon(kDeathPlaceId, GetMapPosition(m_deathPosition), m_IconsContainer.transform, sprite);
                m_deathPlaceIcon.Text.text = "Interface:Map:DeathPlace".T();
                m_deathPlaceIcon.mapObject.transform.localScale = MapCreator.instance.MapFocus.IconsScale;
                m_TObjects.Add(m_deathPlaceIcon);
            }
            else
                deathTransform.localPosition = GetMapPosition(m_deathPosition);

        }

        public void UpdateDeathIconPosition() {
            m_deathPlaceIcon.mapObject.transform.localPosition = GetMapPosition(m_deathPosition);
        }

        /// <summary>
        /// Scales world x/z into map size and shifts the origin to the map centre. With a 300x200
        /// world and a 3000x2000 map, position (150, _, 50) gives (1500-1500, 500-1000) = (0,
        /// -500).
        /// </summary>
        public Vector2 GetMapPosition(Vector3 position) {

            float worldWidth = World.current.Width * TileTemplate.size;
            float worldHeight = World.current.Height * TileTemplate.size;
            float mapWidth = MapCreator.instance.width;
            float mapHeight = MapCreator.instance.height;

            Vector2 mapPosition = new Vector2(position.x / worldWidth * mapWidth, position.z / worldHeight * mapHeight);

            mapPosition.x -= mapWidth * 0.5f;
            mapPosition.y -= mapHeight * 0.5f;

            return mapPosition;
        }

        public TObject GetTObjectByName(string name) {

            for (int i = 0; i < m_TObjects.Count; i++) {

                if (m_TObjects[i].mapObject.name == name)
                    return m_TObjects[i];
            }

            return null;
        }

        public void DestroyTObject(TObject _tobject) {
            for (int i = 0; i < tObjects.Count; i++) {
                // The death place icon is never destroyed here, even when passed in.
                if (tObjects[i] == _tobject && tObjects[i].mapObject.name != kDeathPlaceId) {
                    Destroy(tObjects[i].mapObject);
                    tObjects.Remove(tObjects[i]);
                }
            }
        }
    }

    /// <summary>
    /// Создатель карты.
    /// </summary>
    public class MapCreator : MonoBehaviour {

        public static MapCreator instance;

        public List<MapTileIcon> tileIcons;

        private MapController mapController;

        public Sprite[] MarkerSprites;

        /// <summary>
        /// Sets instance and the focus here so other components can use them from their Start.
        /// </summary>
        void Awake()
        {
            instance = this;
            m_mapFocus = GetComponentInChildren<MapFocus>();
        }

        void Start () {
			IsFirstOpen = true;
			// Builds all tiles once, sized from World.current, which must exist by now.
			CreateMap();
        }

        public bool IsFirstOpen { get; private set; }

        MapFocus m_mapFocus;

		/// <summary>
		/// Открыть карту.
		/// </summary>
        public void OpenMapWindow()
        {
            gameMap.Show();
            m_mapFocus.FocusOnPlayer();

			// MapFocus.Start is called by hand on the first open only.
			if (IsFirstOpen)
			{
				MapFocus.Start();
				IsFirstOpen = false;
			}
        }

        [SerializeField]
        string myID = "map";

        /// <summary>
        /// Требуемый вертикальный размер карты.
        /// </summary>
        int m_VerticalTileCount;
        /// <summary>
        /// Требуемый горизонтальный размер карты.
        /// </summary>
        int m_HorizontalTileCount;

        /// <summary>
        /// Требуемый вертикальный размер карты.
        /// </summary>
        public int verticalTileCount
        {
            get { return m_VerticalTileCount; }
        }

        /// <summary>
        /// Требуемый горизонтальный размер карты.
        /// </summary>
        public int horizontalTileCount
        {
            get { return m_HorizontalTileCount; }
        }

        [SerializeField]
        float m_TileWidth = 100f;
        [SerializeField]
        float m_TileHeight = 100f;

        [SerializeField]
        GameObject tilesContainer;

        GameMap m_GameMap;

        /// <summary>
        /// Карта.
        /// </summary>
        public GameMap gameMap
        {
            get { return m_GameMap; }
        }

        /// <summary>
        /// Фокусировщик карты
        /// </summary>
        public MapFocus MapFocus => m_mapFocus;

        /// <summary>
        /// Ширина тайла карты.
        /// </summary>
        /// <value>Ширина тайла.</value>
        public float tileWidth
        {
            // Adds GridLayoutGroup spacing, so this is the step between tile origins; width and
            // height multiply it by the tile counts.
            get { return m_TileWidth + tilesContainer.GetComponent<GridLayoutGroup>().spacing.x; }
        }

        /// <summary>
        /// Высота тайла карты.
        /// </summary>
        /// <value>Высота тайла.</value>
        public float tileHeight
        {
            get { return m_TileHeight + tilesContainer.GetComponent<GridLayoutGroup>().spacing.y; }
        }

        /// <summary>
        /// Ширина карты.
        /// </summary>
        public float width
        {
            get { return m_HorizontalTileCount * tileWidth; }
        }

        /// <summary>
        /// Высота карты.
        /// </summary>
        public float height
        {
            get { return m_VerticalTileCount * tileHeight; }
        }

        /// <summary>
        /// Создаёт определённый размер карты.
        /// </summary>
        void CreateMap()
        {
            m_HorizontalTileCount = World.current.Width;
            m_VerticalTileCount = World.current.Height;
            m_GameMap = new GameMap(m_HorizontalTileCount, m_VerticalTileCount);

            // GridLayoutGroup places children in sibling order, so rows are created from the
            // highest j down and, within a row, from i = 0 rightwards.
            for (int j = m_VerticalTileCount - 1; j >= 0; j--)
                for (int i = 0; i < m_HorizontalTileCount; i++)
                {
                    if (m_GameMap[i, j] == null)
                        m_GameMap[i, j] = MapTile.CreateMapTile(new Index(i, j), tilesContainer.transform);
                }

            // The map stays hidden until OpenMapWindow shows it.
            gameMap.Hide();
        }

        /// <summary>
		/// Закрывает карту.
        /// </summary>
        public void CloseWindowButton()
        {
			// Only plays the click sound.
			BackgroundSound.instance.PlaySound("MouseClick", 0f);
		}

        /// <summary>
        /// Закрыть окно карты
        /// </summary>
        /// <param name="id"></param>
        public void CloseWindow(string id) {
            if (id == myID) { }
        }
    }
}

// The world's windows and the minimap: the map window (WindowType.Map) with its view, legend and marker placer, the
// transit window of the stations, the hub reactor's window (BunkerActivator), and the minimap of the HUD. The map
// views read the icon table (Data/MapIconStorage, its art blank). Each window is a prefab that WindowsRoot
// instantiates on first use (host/Windows.cs lists them); the minimap is a part of the HUD (host/PlayerHud.cs).
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class WorldWindows
    {
        // The stations that the transit window lists, as the world holds them.
        static readonly TransitStation[] s_Stations = { TransitStation.Hub, TransitStation.Homing, TransitStation.Harrington, TransitStation.Vapor3 };

        static MapIconStorage s_IconStorage;

        // The table of the icons: tile ids and object types, each with a blank sprite.
        public static MapIconStorage IconStorage
        {
            get
            {
                if (s_IconStorage != null)
                    return s_IconStorage;
                s_IconStorage = Resources.Load<MapIconStorage>("Data/MapIconStorage");
                foreach (MapIconStorage.IconData icon in s_IconStorage.TileIcons)
                    icon.Icon = BlankSprite();
                foreach (MapIconStorage.ObjectIconData icon in s_IconStorage.ObjectIcons)
                    icon.Icon = BlankSprite();
                return s_IconStorage;
            }
        }

        // The toolbar's Map button (M submits it), shown once the player has learned the Map skill (the toolbar's map
        // hider).
        public static void MapButton(PlayerUIRoot uiRoot)
        {
            ToolbarController toolbar = uiRoot.GetComponentInChildren<ToolbarController>(true);
            WindowToolbarButton button = QuestObjects.ToolbarButton(toolbar, "Map", WindowType.Map, InputAction.Map, "Options:Controls:Map");
            Set(toolbar, "m_MapHider", button.gameObject.AddComponent<ToolbarButtonHider>());
        }

        static GameObject Prefab(string name, params System.Type[] components)
        {
            GameObject go = EngineLoop.NewPrefab(name);
            go.AddComponent<RectTransform>();
            foreach (System.Type t in components)
                go.AddComponent(t);
            return go;
        }

        // The world map: the tiles and icons laid out in world units (x, z) in the scroll's content, so that a right
        // click's local point there is a world position; the legend beside it.
        public static MovementableSimpleWindow MapWindow()
        {
            GameObject go = Prefab("MapWindow", typeof(MovementableSimpleWindow), typeof(MapWindow));
            GameObject map = Obj("WorldMap", go.transform);
            var scroll = map.AddComponent<ScrollRect>();
            var placer = map.AddComponent<NewMarkerPlacer>();
            GameObject content = Obj("Content", map.transform);
            scroll.content = (RectTransform)content.transform;
            var view = content.AddComponent<MainMapView>();
            MapView(view, (RectTransform)Obj("Tiles", content.transform).transform);
            Set(view, "m_IconsRoot", Obj("Icons", content.transform).transform);

            GameObject legendObject = Obj("Legend", go.transform);
            var legend = legendObject.AddComponent<MapLegendWindow>();
            GameObject line = Prefab("MapLegendLine", typeof(MapLegendLine));
            Set(line.GetComponent<MapLegendLine>(), "m_Text", MenuScenes.Label(line.transform, "Text", "", true));
            FillTree(line);
            Set(legend, "m_LegendLinePrefab", line.GetComponent<MapLegendLine>());

            var window = go.GetComponent<MapWindow>();
            Set(window, "m_MapView", view);
            Set(window, "m_Legend", legend);
            Set(window, "m_MarkerPlacer", placer);
            Set(window, "m_IconStorage", IconStorage);
            FillTree(go);
            return go.GetComponent<MovementableSimpleWindow>();
        }

        // The fields that both map views read: the icon table, the icon prefabs and the tile prefab.
        static void MapView(AbstractMapView view, RectTransform tilesRoot)
        {
            Set(view, "m_IconStorage", IconStorage);
            Set(view, "m_MapViewIcon", Icon("MapViewIcon"));
            Set(view, "m_MapCustomMarkIcon", Icon("MapCustomMarkIcon"));
            Set(view, "m_TilesRoot", tilesRoot);
            GameObject tile = Prefab("MapTile", typeof(MapTileUI));
            new GameObject("Image", typeof(RectTransform), typeof(RawImage)).transform.SetParent(tile.transform, false);
            FillTree(tile);
            Set(view, "m_MapTilePrefab", tile.GetComponent<MapTileUI>());
        }

        static MapViewIcon Icon(string name)
        {
            GameObject go = Prefab(name, typeof(MapViewIcon));
            FillTree(go);
            return go.GetComponent<MapViewIcon>();
        }

        // The minimap of the HUD: the tiles around the player turned with the camera, and the icons.
        public static MinimapView Minimap(Transform hud)
        {
            GameObject go = Obj("Minimap", hud);
            var minimap = go.AddComponent<MinimapView>();
            GameObject rotate = Obj("RotateTilesRoot", go.transform);
            Set(minimap, "m_RotateTilesRoot", rotate.transform);
            MapView(minimap, (RectTransform)Obj("Tiles", rotate.transform).transform);
            Set(minimap, "m_Scale", 1f);
            GameObject mask = Obj("MinimapTileMask", go.transform);
            Set(minimap, "m_MinimapTileMask", mask.AddComponent<MinimapTileMask>());
            Set(mask.GetComponent<MinimapTileMask>(), "m_Background", mask.AddComponent<Image>());
            FillTree(go);
            return minimap;
        }

        // The transit window: a line a station (its name, and the state that the window writes under it) and the
        // button that calls the transit to the chosen one.
        public static MovementableSimpleWindow TransitWindow()
        {
            GameObject go = Prefab("TransitSystemWindow", typeof(MovementableObjectWindow), typeof(TransitSystemWindow));
            var window = go.GetComponent<TransitSystemWindow>();
            var subways = new List<SubwayStationUI>();
            foreach (TransitStation station in s_Stations)
            {
                GameObject line = Obj(station.ToString(), go.transform);
                var selectable = line.AddComponent<OutlineSelectable>();
                var subway = line.AddComponent<SubwayStationUI>();
                MenuScenes.Label(line.transform, "Name", station.ToString(), true);
                Set(subway, "m_Station", station);
                Set(subway, "m_Selectable", selectable);
                Set(subway, "m_StationSubText", MenuScenes.Label(line.transform, "StationSubText", "", true));
                subways.Add(subway);
            }
            Set(window, "m_Subways", subways.ToArray());
            GameObject call = Obj("CallTransitButton", go.transform);
            Set(window, "m_CallTransitButton", call.AddComponent<OutlineSelectable>());
            MenuScenes.Label(call.transform, "Label", "Dialog:S12HomeSweetHome:CallTransit");
            FillTree(go);
            return go.GetComponent<MovementableSimpleWindow>();
        }

        // The black screen that covers a transit's move.
        public static MovementableSimpleWindow BlackScreenWindow()
        {
            GameObject go = Prefab("BlackScreen", typeof(Image), typeof(BlackScreen));
            FillTree(go);
            return go.GetComponent<MovementableSimpleWindow>();
        }

        // The hub reactor's window, which the main generator opens: its state, the days left and the button that
        // turns the hub on.
        public static MovementableSimpleWindow BunkerActivatorWindow()
        {
            GameObject go = Prefab("BunkerActivatorWindow", typeof(MovementableObjectWindow), typeof(CustomSelectableRoot), typeof(BunkerActivator));
            var window = go.GetComponent<BunkerActivator>();
            foreach (string text in new[] { "m_MainTitle", "m_State", "m_DaysLeftTitle", "m_DaysLeftCount", "m_Info" })
                Set(window, text, MenuScenes.Label(go.transform, ObjectName(text), "", true));
            GameObject activate = Obj("ActivateButton", go.transform);
            Set(window, "m_ActivateButton", activate.AddComponent<OutlineSelectable>());
            Set(window, "m_ButtonText", MenuScenes.Label(activate.transform, "Label", "", true));
            FillTree(go);
            return go.GetComponent<MovementableSimpleWindow>();
        }
    }
}

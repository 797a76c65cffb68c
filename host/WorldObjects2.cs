// The world's objects that no quest names, on the Hydra station's tile (MainQuest-7) beside the radio mast that opens
// the map: the museum's map, whose window shows its title and photo; a chain of laser towers, each of which, used,
// lights its laser and arms the next (the first takes 5 scrap for it), the last opening the central door and lighting
// its lamp; and a snowdrift that melts once a player stands in it warmed (the Warming aura of a lit campfire). Their
// art is missing.
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class WorldObjects2
    {
        public static void Register(PrefabStorage storage)
        {
            TileTemplate tile = WorldPrefabs.TileOf(storage, "MainQuest-7");
            // North of the radio mast, the museum's map.
            var map = Terminal<MuseumMapTerminal>(tile, "MuseumMapTerminal", new Vector3(-6f, 0f, 10f), TerminalState.Active);
            Set(map, "title", "Ability:Map");

            // Three towers in a row east of the station, 8 m apart: the first armed (NonActive), the others unarmed
            // (Error) until the one before lights its laser towards them.
            var last = Tower<LastLaserTowerTerminal>(tile, "LastLaserTower", 12f, TerminalState.Error, null);
            var door = Terminal<Door>(tile, "CentralDoor", new Vector3(6f, 0f, 16f), TerminalState.NonActive);
            door.gameObject.AddComponent<Animator>();
            Set(last, "m_CentralDoor", door);
            Set(last, "m_Lamp", Obj("Lamp", last.transform).AddComponent<StreetLamp>());
            var middle = Tower<LaserTowerTerminal>(tile, "LaserTower2", 4f, TerminalState.Error, last);
            // The first tower is lit with 5 scrap (from the wrecks of the car quest's tile); without it the player thinks so.
            var first = Tower<ScrapLaserTowerTerminal>(tile, "LaserTower1", -4f, TerminalState.NonActive, middle);
            Set(first, "m_ScrapNoMindID", "NotEnoughScrap");

            // West of the station, the snowdrift: a trigger on the default layer, which the players walk into.
            var drift = Terminal<SnowdriftTrigger>(tile, "Snowdrift", new Vector3(-14f, 0f, -6f), TerminalState.Active);
            drift.gameObject.layer = LayerMask.NameToLayer("Default");
            drift.gameObject.AddComponent<Animator>();
            var box = drift.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4f, 3f, 4f);
            Set(drift, "m_HeatEffects", new List<string> { "Warming" });

            foreach (Component added in new Component[] { map, last, door, middle, first, drift })
                FillTree(added.gameObject);
            // The last tower arms none: the tower that the fill gave it goes.
            var filled = (Component)typeof(LaserTowerTerminal).GetField("m_NextTowerForActivate",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(last);
            Object.DestroyImmediate(filled.gameObject);
            Set(last, "m_NextTowerForActivate", null);
        }

        // A terminal on the tile, in its first state, its ray looking for usables.
        static T Terminal<T>(TileTemplate tile, string name, Vector3 at, TerminalState state) where T : Component
        {
            T terminal = WorldObjects.AddTerminal<T>(tile, name, at);
            Set(terminal, "m_State", state);
            Buildables.SeesUsables(terminal);
            return terminal;
        }

        // A laser tower at z on the line x = 12, with its laser (off) reaching 8 m north to the next tower.
        static T Tower<T>(TileTemplate tile, string name, float z, TerminalState state, LaserTowerTerminal next) where T : LaserTowerTerminal
        {
            T tower = Terminal<T>(tile, name, new Vector3(12f, 0f, z), state);
            GameObject laser = Obj("Laser", tower.transform);
            laser.AddComponent<Laser>().GetComponent<LineRenderer>().SetPosition(1, new Vector3(0f, 0f, 8f));
            laser.SetActive(false);
            Set(tower, "m_Laser", laser);
            Set(tower, "m_NextTowerForActivate", next);
            return tower;
        }

        // The museum map's window: the map's title and its photo.
        public static MovementableSimpleWindow MuseumMapWindow()
        {
            var window = Windows.Window<ObjectWindow>("MuseumMapWindow");
            var view = window.gameObject.AddComponent<BrandNewUI.MuseumMapWindow>();
            Set(view, "m_Title", MenuScenes.Label(window.transform, "Title", "", true));
            Set(view, "m_PhotoImage", Obj("Photo", window.transform).AddComponent<UnityEngine.UI.Image>());
            return Windows.Finish(window);
        }
    }
}

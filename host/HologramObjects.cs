// The hologram bunker (S16Hawaii, tile "SideQuest-16"): the bunker's environment zone; Gabriel's hologram at the
// entrance, who talks to the players that come in and hands out the key card from his safe; the hologram room, whose
// threshold starts the simulation of the island (the animal dance and its selector, the pina colada that ends it,
// the ceiling that shows once it ends); the obstacle course with its course selector, its confirm panel, its doors, the
// walk-in triggers of its werewolves and the wall that the true werewolf breaks. The creatures that the course spawns
// ("MutantHologram", "WerewolfHologram", "Werewolf") are in the "Creatures" group; the players' Attractor
// (host/MoreCreatures.cs) names them as prey, so that they hunt the players. Their art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterHologram(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Tiles", SideQuest16());
            var holograms = new[] { Creatures.Creature("MutantHologram"), Creatures.Creature("WerewolfHologram") };
            // A hologram leaves nothing behind.
            foreach (NetIdentity hologram in holograms)
                hologram.GetComponent<Creature>().drops = new List<ItemDrop>();
            WorldPrefabs.AddToGroup(storage, "Creatures", holograms);
            WorldPrefabs.AddToGroup(storage, "Creatures", Creatures.Creature("Werewolf"));
            WorldPrefabs.AddToGroup(storage, "Items", EndingObjects.QuestItem("KeyCardDM"));
            // The characters are tagged as players (Gabriel's hologram greets what carries the tag).
            foreach (NetIdentity player in WorldPrefabs.Group(storage, "Players"))
                player.gameObject.tag = "Player";
        }

        static NetIdentity SideQuest16()
        {
            TileTemplate tile = Tile("SideQuest-16");
            // The bunker: the players in it are in its environment (the bunker's, or the island's while the simulation runs).
            var zone = new GameObject("HologramBunker", typeof(BoxCollider), typeof(HologramBunker));
            zone.transform.SetParent(tile.transform, false);
            zone.GetComponent<BoxCollider>().isTrigger = true;
            zone.GetComponent<BoxCollider>().size = new Vector3(40f, 6f, 40f);

            Gabriel(tile);
            Simulation(tile, zone.GetComponent<HologramBunker>());
            ObstacleCourse(tile);
            return Finish(tile);
        }

        // Gabriel's hologram at the entrance: walked up to, he talks, then throws the key card out of his safe, which opens.
        static void Gabriel(TileTemplate tile)
        {
            var gabriel = WalkIn<GabrielManTerminal>(tile, "GabrielManTerminal", new Vector3(0f, 0f, -16f));
            gabriel.gameObject.AddComponent<Animator>();
            Set(gabriel, "m_GabrielSubtitlesZone", Area(gabriel, 20f));
            Set(gabriel, "m_GabrielNameLocalizationKey", "Dialogue:Vapor:Mann_Name");
            Set(gabriel, "m_GabrielPhrasesFirstMeet", new[] { new Phrase("Dialog:S16Gabriel:Hello", 3f), new Phrase("Dialog:S16Gabriel:Simulation", 3f) });
            Set(gabriel, "m_GabrielPhrasesGiveKey", new[] { new Phrase("Dialog:S16Gabriel:GiveKey", 3f) });
            Set(gabriel, "m_GabrielPhrasesAfterPickingCard", new[] { new Phrase("Dialog:S16Gabriel:Goodbye", 3f) });
            var safe = WorldObjects.AddTerminal<NewDoor>(tile, "GabrielSafe", new Vector3(-4f, 0f, -16f));
            safe.gameObject.AddComponent<Animator>();
            Set(safe, "m_IsLockedInit", true);
            Set(gabriel, "m_SafeDoor", safe);
            Set(gabriel, "m_HologramProjectorLight", Obj("HologramProjector", gabriel.transform).AddComponent<Light>());
            Set(gabriel, "m_HologramMesh", Obj("HologramMesh", gabriel.transform));
            Set(gabriel, "m_KeyPrefabId", "KeyCardDM");
            var keySpawn = new GameObject("KeySpawnPoint").transform;
            keySpawn.SetParent(tile.transform, false);
            keySpawn.localPosition = new Vector3(-4f, 0.5f, -12f);
            Set(gabriel, "m_KeySpawnPoint", keySpawn);
        }

        // The hologram room: its threshold starts the simulation, which hides the bunker behind the island; the animal dance
        // shows the next animal at each use of its selector; the pina colada ends the simulation, and the room's ceiling
        // then shows.
        static void Simulation(TileTemplate tile, HologramBunker zone)
        {
            var controller = WalkIn<HologrammController>(tile, "HologrammController", new Vector3(0f, 0f, -8f));
            var curtain = Obj("BlackCurtain", controller.transform).AddComponent<MeshRenderer>();
            curtain.sharedMaterials = new[] { new Material((Shader)null) { name = "BlackCurtain" } };
            Set(controller, "m_BlackCurtainRenderer", curtain);
            Set(controller, "m_DomeRenderer", Obj("Dome", controller.transform).AddComponent<MeshRenderer>());
            GameObject bunker = Obj("TrueBunker", tile.transform);
            Obj("BunkerWalls", bunker.transform).AddComponent<MeshRenderer>();
            Set(controller, "m_TrueBunkerRoot", bunker);
            GameObject island = Obj("Hawaii", tile.transform);
            Obj("Island", island.transform).AddComponent<MeshRenderer>();
            Set(controller, "m_HawaiiRoot", island);
            Set(controller, "m_IsleColliders", Obj("IsleColliders", tile.transform));
            Set(controller, "m_HologramBunker", zone);
            Set(controller, "m_StartingCeilingTerminal", WorldObjects.AddTerminal<CeilingFadeTerminal>(tile, "StartingCeiling", new Vector3(0f, 4f, 0f)));

            var dance = WorldObjects.AddTerminal<HologramAnimalDance>(tile, "HologramAnimalDance", new Vector3(-6f, 0f, 4f));
            foreach (string animal in new[] { "Boar", "Deer", "Bear", "Wolf" })
            {
                // The animal's hologram: a volume that nothing collides with.
                GameObject hologram = Obj("Holografic" + animal, dance.transform);
                hologram.layer = LayerMask.NameToLayer("Ignore Raycast");
                hologram.AddComponent<BoxCollider>().isTrigger = true;
                Set(dance, "m_Holografic" + animal, hologram);
            }
            var selector = Place(tile, WorldObjects.AddTerminal<HologramAnimalDanceSelector>(tile, "HologramAnimalDanceSelector", new Vector3(-6f, 0f, 0f)));
            Set(selector, "m_AnimalDance", dance);
            var pinaColada = Place(tile, WorldObjects.AddTerminal<PinaColada>(tile, "PinaColada", new Vector3(6f, 0f, 0f)));
            Set(pinaColada, "m_HologramController", controller);
        }

        // The obstacle course: the selector turns the confirm panel through the three courses; the panel, on the third,
        // starts it: its entrance opens and a mutant hologram stands at each spawn point; walking on, the players meet the
        // werewolf's hologram, then the true werewolf, who breaks the wall of the secret room; all of them dead, the exit
        // opens.
        static void ObstacleCourse(TileTemplate tile)
        {
            var course = WorldObjects.AddTerminal<HologramObstacleCourse>(tile, "HologramObstacleCourse", new Vector3(14f, 0f, 6f));
            var entrance = WorldObjects.AddTerminal<NewDoor>(tile, "CourseEntrance", new Vector3(12f, 0f, 8f));
            var exit = WorldObjects.AddTerminal<NewDoor>(tile, "CourseExit", new Vector3(12f, 0f, 22f));
            entrance.gameObject.AddComponent<Animator>();
            exit.gameObject.AddComponent<Animator>();
            Set(course, "m_EntranceDoor", entrance);
            Set(course, "m_ExitDoor", exit);
            Set(course, "m_SpawnPoints", new List<Transform> { Point(tile, "MutantSpawn1", new Vector3(10f, 0f, 12f)), Point(tile, "MutantSpawn2", new Vector3(14f, 0f, 12f)) });
            Set(course, "m_PlayerTriggerHoloWerewolf", CourseTrigger(tile, "HoloWerewolfTrigger", new Vector3(12f, 0f, 15f)));
            Set(course, "m_PlayerTriggerTrueWerewolf", CourseTrigger(tile, "TrueWerewolfTrigger", new Vector3(12f, 0f, 18f)));
            Set(course, "m_HoloWerewolfSpawnPoint", Point(tile, "HoloWerewolfSpawn", new Vector3(12f, 0f, 17f)));
            Set(course, "m_TrueWerewolfSpawnPoint", Point(tile, "TrueWerewolfSpawn", new Vector3(17f, 0f, 20f)));
            var wall = WorldObjects.AddTerminal<HologramBrokenWall>(tile, "HologramBrokenWall", new Vector3(16f, 0f, 18f));
            Set(wall, "m_UnbrokenWall", Obj("UnbrokenWall", wall.transform));
            Set(wall, "m_BrokenWall", Obj("BrokenWall", wall.transform));
            Set(wall, "m_SecretRoomCeiling", WorldObjects.AddTerminal<CeilingFadeTerminal>(tile, "SecretRoomCeiling", new Vector3(18f, 4f, 20f)));
            Set(course, "m_BrokenWall", wall);

            var panel = Place(tile, WorldObjects.AddTerminal<HologramCourseConfirmPanel>(tile, "HologramCourseConfirmPanel", new Vector3(12f, 0f, 4f)));
            Set(panel, "m_HintText", "Terminal:HologramCourseConfirmPanel");
            for (int i = 1; i <= 3; i++)
            {
                Set(panel, "m_Course" + i + "PopupKey", i == 3 ? "Dialog:S16Holograms:AccessGranted" : "Dialog:S16Holograms:AccessDenied");
                Set(panel, "m_Course" + i + "DescriptionKey", "Dialog:S16Holograms:Course" + i);
            }
            Set(panel, "m_Course3Terminal", course);
            var selector = Place(tile, WorldObjects.AddTerminal<HologramCourseSelector>(tile, "HologramCourseSelector", new Vector3(9f, 0f, 4f)));
            Set(selector, "m_HintText", "Terminal:HologramCourseSelector");
            Set(selector, "m_CourseConfirmPanel", panel);
        }

        static Transform Point(TileTemplate tile, string name, Vector3 at)
        {
            var point = new GameObject(name).transform;
            point.SetParent(tile.transform, false);
            point.localPosition = at;
            return point;
        }

        // A walk-in trigger of the course, across its way.
        static PlayerTrigger CourseTrigger(TileTemplate tile, string name, Vector3 at)
        {
            var trigger = new GameObject(name, typeof(BoxCollider), typeof(PlayerTrigger));
            trigger.transform.SetParent(tile.transform, false);
            trigger.transform.localPosition = at;
            trigger.GetComponent<BoxCollider>().isTrigger = true;
            trigger.GetComponent<BoxCollider>().size = new Vector3(6f, 6f, 1f);
            return trigger.GetComponent<PlayerTrigger>();
        }
    }
}

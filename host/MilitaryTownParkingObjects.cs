// The military town's parking (M2MilitaryTown, after Gabriel's radio): the blockage that a dynamite lying before it
// blows away, the parking's generator, which takes the generator lying beside it (a quest item), opens the parking's
// double door and starts, and beyond that door the way out of the base, which the players walk into. Their art is
// missing.
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterParking(PrefabStorage storage)
        {
            TileTemplate town = WorldPrefabs.TileOf(storage, "MilitaryTown");
            // Gabriel's radio, used to start each of its dialogs, hangs 2.5 m up: reached from the player's eyes.
            Set(town.GetComponentInChildren<GabrielRadio>(true), "usableDistance", 3f);
            // The blockage, 12 m west of the radio; an explosion within reach of it ruins it and hides its heap.
            var blockage = WorldObjects.AddTerminal<ParkingBlockage>(town, "ParkingBlockage", new Vector3(-12f, 0f, 4f));
            var heap = Obj("Blockage", blockage.transform).AddComponent<BoxCollider>();
            heap.size = new Vector3(6f, 3f, 2f);
            Set(blockage, "m_Blockage", heap.gameObject);
            Lying(town, "Dynamite", new Vector3(-6f, 0f, 0f));
            // Behind it the parking's generator, its lever, its running engine (shown once it starts) and its double door.
            var generator = WorldObjects.AddTerminal<ParkingGenerator>(town, "ParkingGenerator", new Vector3(-16f, 0f, 4f));
            Set(generator, "m_Lever", Obj("Lever", generator.transform).AddComponent<Animator>());
            GameObject engine = Obj("Generator", generator.transform);
            engine.SetActive(false);
            Set(generator, "m_Generator", engine);
            var door = WorldObjects.AddTerminal<NewDoor>(town, "ParkingDoubleDoor", new Vector3(-16f, 0f, 10f));
            door.gameObject.AddComponent<Animator>();
            Set(generator, "m_ParkingDoubleDoor", door);
            Lying(town, "GeneratorMainQuest", new Vector3(-20f, 0f, 0f));
            // The way out of the base, beyond the double door.
            var exit = Obj("LeaveTheBase", town.transform);
            exit.transform.localPosition = new Vector3(-16f, 0f, 14f);
            var box = exit.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4f, 6f, 2f);
            Set(exit.AddComponent<LocalQuestReachTrigger>(), "ReachStepId", "M2LeaveTheBase");
            FillTree(blockage.gameObject);
            FillTree(generator.gameObject);
            FillTree(door.gameObject);
        }
    }
}

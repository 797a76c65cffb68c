// The car quest's tile (SideQuest-14, S14Car): the wrecked jeep at its entrance, the garage's generator with its doors
// and storage, three fuel cans, and the jeep that, refuelled, carries its passengers away (its passengers' window).
// Their art is missing.
using System.Collections.Generic;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterCarQuest(PrefabStorage storage) => WorldPrefabs.AddToGroup(storage, "Tiles", SideQuest14());

        // Walking in at the entrance blows the wrecked jeep up. The garage's generator, started, lights the garage, opens
        // its doors' panels and the storage's inner panel, and leaves the storage's outer panel locked from the other
        // side. A can lies by the wreck, one in the garage, one in the storage: each picked up fills the next of the
        // quest's three fuel steps. Walking up to the car finds it; filled, it opens its passengers' window, whose first
        // passenger starts the ride to the far end of the tile.
        static NetIdentity SideQuest14()
        {
            TileTemplate tile = Tile("SideQuest-14");
            var wreck = WorldObjects.AddTerminal<Q14AnimateBrokenJeep>(tile, "BrokenJeep", new Vector3(0f, 0f, -10f));
            WalkIn(wreck, new Vector3(6f, 3f, 2f));
            foreach (string part in new[] { "polki", "dveri", "brokenJeep" })
                Set(wreck, part, Obj(ObjectName(part), wreck.transform).AddComponent<Animator>());
            GameObject blast = Obj("Blast", wreck.transform);
            blast.SetActive(false);
            Set(wreck, "blast", blast.AddComponent<ParticleSystem>());
            Can(tile, "FuelTank1", new Vector3(4f, 0f, -10f));

            var generator = WorldObjects.AddTerminal<Q14GeneatorTerminal>(tile, "Q14Generator", new Vector3(-6f, 0f, 0f));
            Set(generator, "lights", new[] { Off(Obj("Lamp", generator.transform).AddComponent<Light>()) });
            var mind = Obj("GarageMind", tile.transform).AddComponent<MindTrigger>();
            mind.transform.localPosition = new Vector3(-6f, 1f, -3f);
            mind.gameObject.AddComponent<BoxCollider>();
            WalkIn(mind, new Vector3(4f, 3f, 1f));
            mind.m_MindID = "S14NoPower";
            Set(generator, "MindTrigger", mind.GetComponent<BoxCollider>());
            Set(generator, "doorFront", DoorPanel(tile, "GarageFront", new Vector3(0f, 0f, -4f), TerminalState.NonActive));
            Set(generator, "doorBack", DoorPanel(tile, "GarageBack", new Vector3(0f, 0f, 10f), TerminalState.NonActive));
            Set(generator, "otherTerminal", DoorPanel(tile, "Storage", new Vector3(6f, 0f, 2f), TerminalState.NonActive));
            var sklad = Terminal<Q14SkladTerminal>(tile, "StorageLock", new Vector3(9f, 0f, 2f), TerminalState.Broken);
            Set(generator, "sklad", sklad);
            Can(tile, "FuelTank2", new Vector3(-3f, 0f, 6f));
            Can(tile, "FuelTank3", new Vector3(8f, 0f, 5f));

            var car = WorldObjects.AddTerminal<Q14CarTerminal>(tile, "Q14Car", new Vector3(0f, 0f, 4f));
            car.gameObject.AddComponent<Animator>();
            Set(car, "lights", new[] { Off(Obj("RedLamp", car.transform).AddComponent<Light>()) });
            Set(car, "destination", Point(tile.transform, "Destination", new Vector3(0f, 0f, 20f)));
            Set(car, "SecondJeep", Point(tile.transform, "SecondJeep", new Vector3(0f, 1f, 18f)));
            // Before the car, on its way out: it kills who stands in the car's way while it drives.
            var killer = Obj("KartKiller", car.transform);
            killer.transform.localPosition = new Vector3(0f, 0f, 3f);
            var way = killer.AddComponent<BoxCollider>();
            way.isTrigger = true;
            way.size = new Vector3(3f, 2f, 2f);
            killer.SetActive(false);
            Set(car, "KartKiller", killer.AddComponent<TheKartKiller>());
            var found = WorldObjects.AddTerminal<QuestEventTriggerNotify>(tile, "CarFound", new Vector3(0f, 0f, 2.5f));
            WalkIn(found, new Vector3(4f, 3f, 1f));
            Set(found, "m_QuestEventType", TaskDependency.DependencyType.QuestEvent);
            Set(found, "m_QuestEventID", "S14CarFound");
            return Finish(tile);
        }

        static void Can(TileTemplate tile, string name, Vector3 at) => WorldObjects.AddTerminal<Q14FuelTankTerminal>(tile, name, at);

        static Light Off(Light light)
        {
            light.gameObject.SetActive(false);
            return light;
        }

        // The car's passengers' window: a line for each of its eight seats, and the start button with its hint, which only
        // its first passenger sees.
        public static MovementableSimpleWindow CarWindow()
        {
            var window = Windows.Window<ObjectWindow>("Q14CarTerminalWindow");
            var view = window.gameObject.AddComponent<Q14CarTerminalWindow>();
            window.gameObject.AddComponent<CustomSelectableRoot>();
            GameObject buttons = Obj("ButtonsRoot", window.transform);
            Set(view, "m_ButtonsRoot", buttons);
            Set(view, "m_StartButton", MenuScenes.Button(buttons.transform, "StartButton", "BrandNewUI.OutlineSelectable", "Interface:Q14StartTheCar"));
            Set(view, "m_Hints", new[] { Obj("StartHint", buttons.transform).AddComponent<KeyHint>(), Obj("BackHint", window.transform).AddComponent<KeyHint>() });
            var seats = new List<Q14CarTerminalPassengerLine>();
            for (int i = 1; i <= 8; i++)
            {
                var seat = Obj("Passenger" + i, window.transform).AddComponent<Q14CarTerminalPassengerLine>();
                Set(seat, "m_PlayerName", MenuScenes.Label(seat.transform, "PlayerName", "", true));
                seats.Add(seat);
            }
            Set(view, "m_Passengers", seats);
            return Windows.Finish(window);
        }
    }
}

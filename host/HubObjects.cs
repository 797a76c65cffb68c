// The hub's remaining terminals (S12HomeSweetHome's tile "Hub-1"): the gate's generators that arm the gate's terminal,
// the station's door, the guitar, the music player with its previous and next buttons, the shaking floor by the
// generators and the entrance that a use blows open; and the Twilight zone's Hydra terminals (TwilightZone-1), which
// start their generators and wake the sentinel's trigger. Their art is missing.
using System.Linq;
using Hub;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterHub(PrefabStorage storage)
        {
            TileTemplate hub = WorldPrefabs.TileOf(storage, "Hub-1");
            var added = new System.Collections.Generic.List<Component>();

            // The gate's generators: the first use fills the first slot, the second fills the other and arms the gate.
            var generators = Terminal<HubGateGeneratorsTerminal>(hub, "HubGateGeneratorsTerminal", new Vector3(14f, 0f, -12f), TerminalState.Error);
            Set(generators, "gateTerminal", hub.GetComponentInChildren<HubGateTerminal>());
            for (int i = 1; i <= 2; i++)
            {
                GameObject slot = Obj("Slot" + i, generators.transform);
                slot.SetActive(false);
                Set(generators, "slot" + i, slot);
                Set(generators, "light" + i, Obj("Light" + i, generators.transform).AddComponent<Light>());
            }
            added.Add(generators);

            // The station's door: a use opens it, once.
            var station = Terminal<StationDoorTerminal>(hub, "StationDoorTerminal", new Vector3(-9f, 0f, 14f), TerminalState.NonActive);
            var door = Terminal<Door>(hub, "StationDoor", new Vector3(-9f, 0f, 18f), TerminalState.NonActive);
            Set(station, "door", door);
            added.Add(station);
            added.Add(door);

            // The guitar, and the music player between its buttons.
            added.Add(Terminal<HubGuitar>(hub, "HubGuitar", new Vector3(-3f, 0f, 14f), TerminalState.Active));
            var music = WorldObjects.AddTerminal<HubMusicPlay>(hub, "HubMusicPlay", new Vector3(6f, 0f, 14f));
            music.gameObject.AddComponent<AudioSource>();
            Set(music, "audioSource", music.gameObject);
            var previous = Terminal<HubMusicPrev>(hub, "HubMusicPrev", new Vector3(3f, 0f, 14f), TerminalState.Active);
            var next = Terminal<HubMusicNext>(hub, "HubMusicNext", new Vector3(9f, 0f, 14f), TerminalState.Active);
            Set(previous, "playButton", music);
            Set(next, "playButton", music);
            added.AddRange(new Component[] { music, previous, next });

            // The floor by the generators shakes the camera of the player on it.
            var shake = Terminal<HubCamShake>(hub, "HubCamShake", new Vector3(0f, 0f, 22f), TerminalState.Active);
            shake.gameObject.layer = LayerMask.NameToLayer("Default");
            var area = shake.GetComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(6f, 4f, 6f);
            added.Add(shake);

            // The entrance blocked by rubble, which the main generator's power makes ready to blow; its ceiling and the
            // collider that closes the way go with it.
            var entrance = Terminal<HubEntraceExplTerminal>(hub, "HubEntraceExplTerminal", new Vector3(14f, 0f, 4f), TerminalState.NonActive);
            Obj("Rubble", entrance.transform).SetActive(false);
            GameObject ceiling = Obj("EntranceCeiling", hub.transform);
            ceiling.transform.localPosition = new Vector3(14f, 3f, 8f);
            Set(entrance, "_entraceCeiling", ceiling);
            GameObject way = Obj("EffectEntrance", hub.transform);
            way.transform.localPosition = new Vector3(14f, 1f, 8f);
            Set(entrance, "_effectEntrance", (Collider)way.AddComponent<BoxCollider>());
            Set(hub.GetComponentInChildren<HubMainGeneratorTerminal>(), "m_Administration", entrance);
            added.Add(entrance);
            foreach (GameObject go in new[] { ceiling, way }.Concat(added.Select(c => c.gameObject)))
                FillTree(go);

            TwilightHydras(storage);
        }

        // The Twilight zone's Hydra terminals: each, used, runs its generators and wakes the sentinel's trigger.
        static void TwilightHydras(PrefabStorage storage)
        {
            TileTemplate zone = WorldPrefabs.TileOf(storage, "TwilightZone-1");
            var hydra = Terminal<global::TwilightZone.Hydra3Terminal>(zone, "Hydra3Terminal", new Vector3(-6f, 0f, -16f), TerminalState.Active);
            Set(hydra, "sentinelTrigger", SentinelTrigger(hydra));
            Set(hydra, "generators", new[] { Generator(zone, -8f), Generator(zone, -4f) });
            var hydra2 = Terminal<global::TwilightZone.Hydra3Terminal2>(zone, "Hydra3Terminal2", new Vector3(6f, 0f, -16f), TerminalState.Active);
            Set(hydra2, "sentinelTrigger", SentinelTrigger(hydra2));
            Set(hydra2, "electricity", new[] { Generator(zone, 6f) });
            foreach (Transform child in zone.transform)
                if (child.GetComponent<ElectroGeneratorTerminal>() != null || child.name.StartsWith("Hydra3"))
                    FillTree(child.gameObject);
        }

        // The sentinel's trigger south of the terminal, off until the terminal wakes it; used, it goes again.
        static BoxCollider SentinelTrigger(Component terminal)
        {
            var trigger = WorldObjects.AddTerminal<global::SentinelTrigger>(terminal.GetComponentInParent<TileTemplate>(), "SentinelTrigger",
                terminal.transform.localPosition - new Vector3(0f, 1f, 4f));
            Set(trigger, "m_State", TerminalState.Active);
            Buildables.SeesUsables(trigger);
            FillTree(trigger.gameObject);
            trigger.gameObject.SetActive(false);
            return trigger.GetComponent<BoxCollider>();
        }

        // An electric generator north of a Hydra terminal, with its sparks and its explosion.
        static ElectroGeneratorTerminal Generator(TileTemplate zone, float x)
        {
            var generator = Terminal<ElectroGeneratorTerminal>(zone, "ElectroGenerator", new Vector3(x, 0f, -12f), TerminalState.NonActive);
            generator.gameObject.AddComponent<MeshFilter>();
            GameObject sparks = Obj("Electricity", generator.transform);
            Set(generator, "electricity", sparks.AddComponent<ParticleSystem>());
            sparks.SetActive(false);
            Set(generator, "explosion", Obj("Explosion", generator.transform).AddComponent<ParticleSystem>());
            return generator;
        }
    }
}

// The Twilight zone's sentinel and what stands against it (TwilightZone): the "Sentinel" creature (it throws blobs,
// and once shocked summons dark entities, "Smokeguy", which die 15 s later; dead, it shrinks into the ghoul, the
// "GhoulTerminal" that it leaves), which lies in wait in the zone's north-east; the vapor transformers beside it, whose
// lever discharges them: a sentinel in their field is shocked and they break; and the vapor gates' second terminal,
// which opens its two gates once the third power station runs. Their art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterSentinel(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Creatures", Sentinel());
            WorldPrefabs.AddToGroup(storage, "Objects", GhoulTerminal());
            // The dark entities that the sentinel summons die on their timer.
            foreach (NetIdentity creature in WorldPrefabs.Group(storage, "Creatures"))
                if (creature.name == "Smokeguy")
                    creature.gameObject.AddComponent<CreatureDelayedDeath>();
            TileTemplate zone = WorldPrefabs.TileOf(storage, "TwilightZone-1");
            Lying(zone, "Sentinel", new Vector3(16f, 0f, 22f));
            // The transformers 6 m north of their lever; their field covers the ground around them up to the lever.
            var transformator = WorldObjects.AddTerminal<VaporTransformator>(zone, "VaporTransformator", new Vector3(16f, -1f, 16f));
            var field = Obj("ElectricShockField", transformator.transform).AddComponent<BoxCollider>();
            field.isTrigger = true;
            field.size = new Vector3(12f, 6f, 20f);
            Set(transformator, "m_ElectricShockCollider", field);
            Set(transformator, "m_PlayerShockAuraHolder", transformator.gameObject.AddComponent<AuraHolder>());
            Set(transformator, "m_PlayerShockAuraAuraRadius", 3f);
            var objects = new List<VaporTransformatorObject>();
            for (int i = 0; i < 2; i++)
            {
                var unit = Obj("Transformator" + (i + 1), transformator.transform).AddComponent<VaporTransformatorObject>();
                unit.transform.localPosition = new Vector3(i == 0 ? -3f : 3f, 0f, 4f);
                unit.TransformatorBroken = Obj("Broken", unit.transform);
                unit.TransformatorBroken.SetActive(false);
                objects.Add(unit);
            }
            Set(transformator, "m_TransformatorObjects", objects);
            var lever = WorldObjects.AddTerminal<VaporTransformatorControl>(zone, "VaporTransformatorControl", new Vector3(16f, 0f, 10f));
            Set(lever, "m_Transformator", transformator);
            Set(lever, "m_InteractSound", "TerminalAction");
            FillTree(transformator.gameObject);
            FillTree(lever.gameObject);
            // The vapor gates' terminal, 10 m east of the other's: shut (Error) until the third power station runs.
            var gate = WorldObjects.AddTerminal<TwilightZone.VaporGateTerminal>(zone, "VaporGateTerminal", new Vector3(20f, 0f, 4f));
            Set(gate, "m_State", TerminalState.Error);
            Set(gate, "TerminalNameKey", "Terminal:VaporGateTerminal");
            Buildables.SeesUsables(gate);
            Set(gate, "gate1", Gate(zone, "VaporGate1", new Vector3(18f, 0f, 8f)));
            Set(gate, "gate2", Gate(zone, "VaporGate2", new Vector3(22f, 0f, 8f)));
            Set(gate, "lights", new[] { Obj("VaporGateLight", gate.transform).AddComponent<Light>() });
            FillTree(gate.gameObject);
        }

        // The sentinel: a creature of 100 health with its arms, its blob (thrown from its left arm), its particles and
        // its animator (throw, summon, pain, death).
        static NetIdentity Sentinel()
        {
            NetIdentity sentinel = Creatures.Creature<SentinelCreature, SentinelCreatureControl>("Sentinel");
            sentinel.gameObject.AddComponent<SentinelDataHolder>();
            RuntimeAnimatorController controller = sentinel.GetComponent<Animator>().runtimeAnimatorController;
            // Its throw and summon end its attack with their clips.
            foreach (string state in new[] { "Throw", "Summon" })
                Animators.State(controller, state, 1f, state, Animators.Behaviour<AttackStateAnimation>());
            foreach (string state in new[] { "Pain", "Die" })
                Animators.State(controller, state, 1f, state);
            var creature = sentinel.GetComponent<SentinelCreature>();
            GameObject blob = EngineLoop.NewPrefab("SentinelBlob");
            blob.AddComponent<Rigidbody>().useGravity = false;
            blob.AddComponent<SphereCollider>().isTrigger = true;
            blob.AddComponent<Sound>();
            blob.AddComponent<AudioSource>();
            blob.AddComponent<SentinelBlobScript>();
            FillTree(blob);
            creature.SentinelBlob = blob;
            creature.LArm = Obj("LArm", sentinel.transform).transform;
            creature.LArm.localPosition = new Vector3(-1f, 2f, 0f);
            creature.RArm = Obj("RArm", sentinel.transform).transform;
            creature.RArm.localPosition = new Vector3(1f, 2f, 0f);
            var control = sentinel.GetComponent<SentinelCreatureControl>();
            control.LefttArm = creature.LArm;
            control.RightArm = creature.RArm;
            FillTree(sentinel.gameObject);
            Creatures.LeaveFollowerUnset(creature);
            foreach (Stat stat in creature.DesignersStats)
                if (stat.type == StatType.Health || stat.type == StatType.HealthMax)
                {
                    stat.value = 100f;
                    ((ISerializationCallbackReceiver)stat).OnAfterDeserialize();
                }
            return sentinel;
        }

        // What the sentinel leaves: the dying ghoul, whose subtitles reach the players within 6 m.
        static NetIdentity GhoulTerminal()
        {
            GameObject go = Buildables.NetObject("GhoulTerminal");
            var subIds = new List<NetSubIdentityId>();
            GameObject body = Buildables.SubIdentity(go.transform, "Ghoulmann", subIds);
            Set(go.AddComponent<NetSubIdentityManager>(), "m_SubIdentites", subIds);
            Buildables.UsableBox(body);
            body.AddComponent<Sound>();
            body.AddComponent<Ragdoll>();
            var ghoul = body.AddComponent<GhoulmannTerminal>();
            var subtitles = Obj("SubtitlesZone", body.transform).AddComponent<SphereCollider>();
            subtitles.isTrigger = true;
            subtitles.radius = 6f;
            Set(ghoul, "m_SubtitlesZone", subtitles);
            Set(ghoul, "m_GhoulNameLocalizationKey", "Dialogue:Vapor:Mann_Name");
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }
    }
}

// The creatures that the quests' places hold, built as host/Creatures.cs builds the zones' ones, with the parts that
// their own code reads: the Yeti in its lair (SideQuest-13, S13LairOfBeast) with its falling rocks and their shadows.
// The players' Attractor names them as prey, so that they hunt the players. The art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class MoreCreatures
    {
        public const string Yeti = "Yeti";

        public static void Register(PrefabStorage storage, IEnumerable<NetIdentity> players)
        {
            WorldPrefabs.AddToGroup(storage, "Creatures", YetiCreature());
            WorldPrefabs.AddToGroup(storage, "Tiles", Lair("SideQuest-13", Yeti, new Vector3(0f, 0f, 10f)));
            foreach (NetIdentity player in players)
            {
                var enemies = (List<AttractorEnemy>)Field(player.GetComponent<Attractor>(), "Enemies");
                foreach (string id in new[] { Yeti })
                    enemies.Add(new AttractorEnemy { ID = id, Type = TargetType.EasyEnemy, VisionRadius = 15f, SmellRadius = 10f, TouchRadius = 2.5f });
            }
        }

        static object Field(object target, string name) =>
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        // A creature of the zones' kind with its own stats: health, its bite's damage and reach.
        static NetIdentity Creature<TCreature, TControl>(string id, float health, float damage, float reach) where TCreature : Creature where TControl : CreatureControl
        {
            NetIdentity prefab = Creatures.Creature<TCreature, TControl>(id);
            Set(prefab.GetComponent<Creature>(), "stats", WorldPrefabs.Stats(new Dictionary<StatType, float>
            {
                { StatType.Health, health }, { StatType.HealthMax, health }, { StatType.Speed, 4f }, { StatType.Detection, 15f },
                { StatType.AttackRange, reach }, { StatType.SprintRange, 0f }, { StatType.EscapeHealth, 0f },
                { StatType.DamageMin, damage }, { StatType.DamageMax, damage * 1.5f }, { StatType.Satiety, 50f }, { StatType.SatietyMax, 100f },
                { StatType.DamageModifier, 100f }, { StatType.Experience, health / 6f },
            }));
            return prefab;
        }

        // A tile of its own that holds the creature at its place (generation creates it with the tile's objects).
        static NetIdentity Lair(string tileId, string creature, Vector3 at)
        {
            NetIdentity tile = WorldPrefabs.Tile(tileId, TileType.Custom);
            tile.GetComponent<TileTemplate>().objects = new List<ObjectTemplate>
            {
                new ObjectTemplate { id = creature, localPosition = at, localEulerAngles = Vector3.zero },
            };
            return tile;
        }

        // The Yeti: it bites, jumps at its prey (YetiJump: its landing's dust), roars (YetiRoar: rocks fall around its
        // prey) and rages (YetiPowerUp: its body reddens); each skill's state ends its attack. Dead, it drops meat.
        static NetIdentity YetiCreature()
        {
            NetIdentity yeti = Creature<YetiCreature, YetiCreatureControl>(Yeti, 150f, 15f, 3f);
            GameObject go = yeti.gameObject;
            go.GetComponent<Creature>().drops = new List<ItemDrop> { new ItemDrop { id = "RawMeat", chance = 100 } };
            Obj("Body", go.transform).AddComponent<MeshRenderer>();
            Obj("JumpDust", go.transform).AddComponent<ParticleSystem>();
            RuntimeAnimatorController controller = go.GetComponent<Animator>().runtimeAnimatorController;
            foreach ((string skill, float length) in new[] { ("YetiJump", 1.2f), ("YetiRoar", 2.5f), ("YetiPowerUp", 1.5f) })
                Animators.State(controller, skill, length, skill, Animators.Behaviour<AttackState>(s =>
                {
                    s.parameter = skill + "Variant";
                    s.variants = 2;
                    s.triggersNames = new List<string>();
                    s.variantsTrigger = new List<int> { 0, 0 };
                    s.activateTimes = new List<float> { 0.5f, 0.5f };
                }));
            go.GetComponent<YetiCreature>().YetiRock = YetiRock();
            FillTree(go);
            Creatures.LeaveFollowerUnset(go.GetComponent<Creature>());
            return yeti;
        }

        // A rock that the roar brings down from 100 m over 3 s, its shadow growing below it; then it breaks and sinks (its
        // aura and collider go off).
        static GameObject YetiRock()
        {
            GameObject rock = EngineLoop.NewPrefab("YetiRock");
            rock.AddComponent<AudioSource>();
            rock.AddComponent<SphereCollider>().isTrigger = true;
            var breaks = new RuntimeAnimatorController { name = "YetiRock", defaultState = "Idle" };
            Animators.State(breaks, "Idle", 1f);
            Animators.State(breaks, "Break", 1f, "Break");
            rock.AddComponent<Animator>().runtimeAnimatorController = breaks;
            rock.AddComponent<StaticEffectAura>();
            var falls = rock.AddComponent<YetiFallingRock>();
            GameObject shadow = EngineLoop.NewPrefab("YetiRockShadow");
            shadow.AddComponent<Projector>();
            shadow.AddComponent<YetiFallingRockShadow>();
            falls.RockShadow = shadow;
            return rock;
        }
    }
}

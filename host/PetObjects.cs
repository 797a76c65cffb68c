// The pets' part of the world: what a tamed creature takes (TamedCreatureUsable on the wolf: meat and the healing
// items; on the deer: vegetables and the healing items), the deer of zone 1 (group "Creatures", built as the wolf is;
// the berries are its bait, as the raw meat is the wolf's), the sleigh kit (the item "SleighCreator", which lies on the
// home tile) that, used on a tamed deer, builds the "Sleigh" (group "Buildables": a follower building whose ropes run
// to the deer, and which the deer pulls). The art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class PetObjects
    {
        public const string Deer = "Deer", SleighCreator = "SleighCreator", Sleigh = "Sleigh", DeerBait = "Berries";

        public static void Register(PrefabStorage storage)
        {
            foreach (NetIdentity creature in WorldPrefabs.Group(storage, "Creatures"))
                if (creature.name == Creatures.Wolf)
                    Pet<TamedCreatureUsable>(creature.gameObject, CreatureFoodRation.Predator);
            NetIdentity deer = Creatures.Creature(Deer);
            // Its model (the selector's mark reads its size when a sleigh kit is dragged over the deer).
            Obj("Model", deer.transform).AddComponent<SkinnedMeshRenderer>();
            Pet<DeerSleighCreator>(deer.gameObject, CreatureFoodRation.Deer);
            WorldPrefabs.AddToGroup(storage, "Creatures", deer);
            WorldPrefabs.AddToGroup(storage, "Buildables", SleighBuilding());
            WorldPrefabs.AddToGroup(storage, "Items", Items.Item(SleighCreator, ItemType.AnimalTool, 1, new ItemTag[0]));
            foreach (NetIdentity item in WorldPrefabs.Group(storage, "Items"))
                if (item.name == DeerBait)
                {
                    var attractor = item.gameObject.AddComponent<Attractor>();
                    attractor.Domesticate = true;
                    attractor.CanBeEaten = true;
                    Set(attractor, "Enemies", new List<AttractorEnemy>
                    {
                        new AttractorEnemy { ID = Deer, Type = TargetType.EasyEnemy, VisionRadius = 4f, SmellRadius = 4f, TouchRadius = 2.5f },
                    });
                }
            WorldPrefabs.TileOf(storage, "HomeTutorial").objects.Add(new ObjectTemplate { id = SleighCreator, localPosition = new Vector3(-15f, 0f, -15f), localEulerAngles = Vector3.zero });
        }

        // What its owner can use on a tamed creature: its food by its ration, and the healing items.
        static void Pet<T>(GameObject creature, CreatureFoodRation ration) where T : TamedCreatureUsable
        {
            Set(creature.AddComponent<T>(), "m_FoodRation", ration);
        }

        // The sleigh: a building that its deer pulls (its control keeps it on the ground and moves it after the deer),
        // with the two ropes from its front to the deer; no cost (the kit is its price), its views hitched (1) and not (2).
        // Its speed is in the control's units (Stat.baseSpeed each): 3.5 m/s, as fast as a walking player.
        static NetIdentity SleighBuilding()
        {
            GameObject go = Buildables.NetObject(Sleigh);
            go.layer = LayerMask.NameToLayer("Building");
            go.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1f, 2f);
            var sleigh = go.AddComponent<CreatureDirectFollower>();
            go.AddComponent<Inventory>();
            Set(sleigh, "id", Sleigh);
            Set(sleigh, "m_Costs", new[] { Buildables.Cost(0, 0) });
            Set(sleigh, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float>
            {
                { StatType.Health, 100f }, { StatType.HealthMax, 100f }, { StatType.Experience, 0f }, { StatType.Speed, 100f },
            }));
            Set(sleigh, "m_Images", new[] { BlankSprite() });
            var levels = new List<Animator>();
            foreach (string view in new[] { "Hitched", "Unhitched" })
            {
                var level = new GameObject(view, typeof(Animator), typeof(MeshRenderer));
                level.transform.SetParent(go.transform, false);
                level.SetActive(view == "Hitched");
                levels.Add(level.GetComponent<Animator>());
            }
            Set(sleigh, "m_Levels", levels.ToArray());
            Set(go.AddComponent<CreatureDirectFollowerControl>(), "m_CheckLayers", (LayerMask)LayerMask.GetMask("Default"));
            foreach (string side in new[] { "Right", "Left" })
            {
                var rope = new GameObject(side + "Rope", typeof(LineRenderer), typeof(FollowerRope));
                rope.transform.SetParent(go.transform, false);
                rope.SetActive(false);
                Set(rope.GetComponent<FollowerRope>(), "m_StartPosition", go.transform);
                Set(rope.GetComponent<FollowerRope>(), "m_StartPositionOffset", new Vector3(side == "Right" ? 0.5f : -0.5f, 0.5f, 1f));
                Set(sleigh, "m_" + side + "Rope", rope.GetComponent<FollowerRope>());
            }
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }
    }
}

// The hub's training dummy (S12HomeSweetHome's tile "Hub-1", by its rooms' panels): a target that a player hits for
// attack experience (the hit's notification shows the experience); it never dies. It shakes on a hit
// (its animator's "Hit"). The art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class DummyObjects
    {
        public const string Dummy = "Dummy";

        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Objects", DummyPrefab());
            WorldPrefabs.TileOf(storage, "Hub-1").objects.Add(new ObjectTemplate { id = Dummy, localPosition = new Vector3(-16f, 0f, -4f), localEulerAngles = Vector3.zero });
        }

        static NetIdentity DummyPrefab()
        {
            GameObject go = EngineLoop.NewPrefab(Dummy);
            go.layer = LayerMask.NameToLayer("Enemy");
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            var dummy = go.AddComponent<global::Dummy>();
            dummy.id = Dummy;
            Set(dummy, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 100f }, { StatType.HealthMax, 100f } }));
            var body = go.AddComponent<CapsuleCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.radius = 0.4f;
            body.height = 1.8f;
            var shakes = new RuntimeAnimatorController { name = "Dummy", defaultState = "Idle" };
            Animators.State(shakes, "Idle", 1f);
            Animators.State(shakes, "Hit", 0.5f, "Hit");
            go.AddComponent<Animator>().runtimeAnimatorController = shakes;
            go.AddComponent<Sound>();
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }
    }
}

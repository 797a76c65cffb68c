// The crystal resource (group "Resources", on the Radiostation region): hit by a player it gives Crystal (Dark Crystal
// while dark) as a stone gives Stone, its model showing unbroken, damaged or broken (ResourceVisualTerminal). Its
// terminal (CrystalResourceTerminal, with the colour changer of its model) may turn it dark at night: it then calls up a
// phantom at each of its two spawn places, and kills them when the night ends. The art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class CrystalObjects
    {
        public const string Crystal = "CrystalResource";

        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Resources", CrystalPrefab());
            WorldPrefabs.AddToGroup(storage, "Items", Items.Item("Crystal", ItemType.Resource, 20, new ItemTag[0]), Items.Item("DarkCrystal", ItemType.Resource, 20, new ItemTag[0]));
            WorldPrefabs.TileOf(storage, "Radiostation-1").objects.Add(new ObjectTemplate { id = Crystal, localPosition = new Vector3(-10f, 0f, -4f), localEulerAngles = Vector3.zero });
        }

        static NetIdentity CrystalPrefab()
        {
            GameObject go = Buildables.NetObject(Crystal);
            var resource = go.AddComponent<CrystalResource>();
            resource.id = Crystal;
            Set(resource, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 300f }, { StatType.HealthMax, 300f } }));
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(1.5f, 2f, 1.5f);
            box.center = new Vector3(0f, 1f, 0f);
            var subIds = new List<NetSubIdentityId>();

            // The model's three states, which the visual terminal shows by the resource's health.
            GameObject visual = Buildables.SubIdentity(go.transform, "CrystalVisual", subIds);
            var view = visual.AddComponent<ResourceVisualTerminal>();
            foreach (string state in new[] { "Unbroken", "Damaged", "Broken" })
            {
                var model = new GameObject(state, typeof(MeshRenderer));
                model.transform.SetParent(visual.transform, false);
                model.SetActive(state == "Unbroken");
                Set(view, "m_" + state, model);
            }

            // The terminal: its light, the colour changer of the model, and the phantoms' spawn places beside it.
            GameObject terminal = Buildables.SubIdentity(go.transform, "CrystalTerminal", subIds);
            terminal.AddComponent<Sound>();
            var glow = new GameObject("Glow", typeof(MeshRenderer), typeof(MaterialColorChanger));
            glow.transform.SetParent(terminal.transform, false);
            Set(terminal.AddComponent<ComplexMaterialColorChanger>(), "m_SiblingChangers", new List<MaterialColorChanger> { glow.GetComponent<MaterialColorChanger>() });
            var crystal = terminal.AddComponent<CrystalResourceTerminal>();
            Set(crystal, "m_StateChangeLight", terminal.AddComponent<Light>());
            var places = new List<Transform>();
            foreach (float x in new[] { -4f, 4f })
            {
                var place = new GameObject("PhantomSpawn", typeof(Transform));
                place.transform.SetParent(terminal.transform, false);
                place.transform.localPosition = new Vector3(x, 0f, 3f);
                places.Add(place.transform);
            }
            Set(crystal, "m_PhantomsSpawnPositions", places);
            // The resource's own links to its two terminals (else the filler would give it new, unnetworked ones).
            Set(resource, "m_CrystalTerminal", crystal);
            Set(resource, "m_VisualTerminal", view);
            Set(go.AddComponent<NetSubIdentityManager>(), "m_SubIdentites", subIds);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }
    }
}

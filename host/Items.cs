// The items that lie in the world (group "Items"): a food, a melee weapon with the model that the hand holds (its
// fake object), an armour piece, a raw meat that spoils, the human meat that a dead player leaves, the rot that spoiled
// food turns into, and the place of death that the map marks. Each is a model that can be picked up (a collider on the
// layer that the Selector looks for), thrown and dropped (a body and its throw trigger), with a sound; the art is
// missing. The start tile holds the first four.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class Items
    {
        // Id, type, stack, tags; the start tile's items lie a few metres in front of the players' start places.
        static readonly (string Id, ItemType Type, int Max, ItemTag[] Tags)[] s_Items =
        {
            ("Berries", ItemType.Consumable, 10, new ItemTag[0]), ("Knife", ItemType.Weapon, 1, new[] { ItemTag.Throwable }),
            ("Jacket", ItemType.Armor, 1, new ItemTag[0]), ("RawMeat", ItemType.Consumable, 5, new[] { ItemTag.Spoilable }),
            ("HumanMeat", ItemType.Consumable, 5, new[] { ItemTag.Spoilable }), ("Rot", ItemType.Resource, 10, new ItemTag[0]),
        };

        static readonly (string Id, float X, float Z)[] s_OnTheStartTile =
        {
            ("Knife", -4.5f, 3f), ("Berries", -9f, 4f), ("RawMeat", -3f, 6f), ("Jacket", -9f, 8f),
        };

        public static void Register(PrefabStorage storage)
        {
            var prefabs = new List<NetIdentity>();
            foreach (var item in s_Items)
                prefabs.Add(Item(item.Id, item.Type, item.Max, item.Tags));
            WorldPrefabs.AddToGroup(storage, "Items", prefabs.ToArray());
            // The player's first item is one of them too: dropped at death, it lies in the world.
            foreach (NetIdentity energyBar in WorldPrefabs.Group(storage, "Items"))
                if (energyBar.name == "EnergyBar" && energyBar.GetComponent<ItemUsable>() == null)
                    Pickable(energyBar.gameObject);
            SetFakeObject(storage, "Knife", Fake("Knife"));
            WorldPrefabs.AddToGroup(storage, "Objects", DeathPlace());
            PlaceOnStartTile(storage);
        }

        // The character's parts for its things: the overview that the equipment window shows, and the dropper that
        // keeps the places where the player stood (its things drop there when it dies).
        public static void Character(GameObject go)
        {
            InventoryWindows.Overview(go);
            go.AddComponent<HoleEdgeItemDropper>();
        }

        // The layers that the pointer's selector looks at: the mouse's ray and the overlap of things in reach.
        public static void SelectorMasks(BrandNewUI.Selector selector)
        {
            Set(selector, "m_UsableOverlapMask", (LayerMask)LayerMask.GetMask("Usable", "QuestUsable", "Building"));
            Set(selector, "m_RaycastMask", (LayerMask)LayerMask.GetMask("Default", "Usable", "QuestUsable", "Enemy", "Resource", "Building", "Player"));
        }

        // Places the start tile's items among its objects (after the tile's own objects are set).
        static void PlaceOnStartTile(PrefabStorage storage)
        {
            foreach (NetIdentity prefab in WorldPrefabs.Group(storage, "Tiles"))
            {
                TileTemplate tile = prefab.GetComponent<TileTemplate>();
                if (tile.id != "Start-2")
                    continue;
                tile.objects ??= new List<ObjectTemplate>();
                foreach (var (id, x, z) in s_OnTheStartTile)
                    tile.objects.Add(new ObjectTemplate { id = id, localPosition = new Vector3(x, 0f, z), localEulerAngles = Vector3.zero });
            }
        }

        // An item lying in the world: its model, and the parts of a thing that can be picked up.
        internal static NetIdentity Item(string id, ItemType type, int max, ItemTag[] tags)
        {
            NetIdentity identity = WorldPrefabs.Item(id, type);
            var model = identity.GetComponent<ItemModel>();
            Set(model, "m_Max", max);
            Set(model, "m_ItemTags", new List<ItemTag>(tags));
            Pickable(identity.gameObject);
            if (Array.IndexOf(tags, ItemTag.Spoilable) >= 0)
                Spoilage<ItemModelSpoilageController>(identity.gameObject, ItemEnviromentType.Ground);
            FillTree(identity.gameObject);
            return identity;
        }

        // The usable that picks the item up (a box on the "Usable" layer, above the item's place: laid on the ground,
        // it lies on it), a body that falls and rests, its throw trigger with its trail, and its sound.
        internal static void Pickable(GameObject go)
        {
            go.layer = LayerMask.NameToLayer("Usable");
            go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.2f, 0.4f);
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.1f, 0f);
            go.AddComponent<Rigidbody>();
            go.AddComponent<TrailRenderer>();
            go.AddComponent<ThrowTrigger>();
            if (go.GetComponent<Sound>() == null)
                go.AddComponent<Sound>();
            go.AddComponent<ItemUsable>();
        }

        // The spoilage of the items on the object, in the surroundings of that temperature (SpoilageInfo.xml).
        public static void Spoilage<T>(GameObject go, ItemEnviromentType surroundings) where T : SpoilageControllerAbstract
        {
            Set(go.AddComponent<T>(), "m_InitialEnviromentType", surroundings);
        }

        // The model that the hand holds: an ItemModelFake with the collider of its hits, whose first child has the
        // model's own collider (both off while held).
        internal static ItemModelFake Fake(string id)
        {
            GameObject go = EngineLoop.NewPrefab(id + "Fake");
            var fake = go.AddComponent<ItemModelFake>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.4f);
            var blade = new GameObject("Blade", typeof(BoxCollider), typeof(MeshRenderer));
            blade.transform.SetParent(go.transform, false);
            blade.GetComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.3f);
            FillTree(go);
            return fake;
        }

        // The place where a player died, which the map controller marks on the maps.
        static NetIdentity DeathPlace()
        {
            GameObject go = EngineLoop.NewPrefab("PlayerDeathPlace");
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // For `look`: the item models that the player holds, each with the mount that holds it.
        public static void LookInHand(Player player)
        {
            foreach (ItemModelFake held in player.GetComponentsInChildren<ItemModelFake>())
                Console.WriteLine("  in the hand: " + held.Item?.id + " (" + held.name + " under " + held.transform.parent.name + ")");
        }

        // Sets the fake object of a prefab of the storage's serialized data.
        internal static void SetFakeObject(PrefabStorage storage, string prefabId, ItemModelFake fake)
        {
            const BindingFlags fields = BindingFlags.Instance | BindingFlags.NonPublic;
            foreach (object group in (IList)typeof(PrefabStorage).GetField("m_GroupData", fields).GetValue(storage))
                foreach (object entry in (Array)group.GetType().GetField("PrefabData").GetValue(group))
                    if ((string)entry.GetType().GetField("PrefabId").GetValue(entry) == prefabId)
                        entry.GetType().GetField("FakeObject").SetValue(entry, fake);
        }
    }
}

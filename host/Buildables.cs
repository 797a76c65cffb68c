// The crafting part of the world as the designers' prefabs and assets would hold it: the buildings of the "Buildables"
// group (with their costs per level, windows and storage), the campfire that its item places, the items that the
// recipes, fires, garden and vaults name (group "Items"), the garden and the vaults that stand on the start tile, a
// bag, and the data assets: the recipes in each character's CraftSystem, the garden's plants and the vaults' loot.
using System;
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using CodeStage.AntiCheat.ObscuredTypes;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class Buildables
    {
        // The buildings of the build menu, with their window, storage slots and costs (wood, stone) by level (the
        // shelter's eight: its window describes the upgrade of each level below 8; the workshop's ten, as its window
        // counts them). The storage has the slots that the window opens at the last level (the shelter's and the
        // workshop's 5, and 1 more a level; the chest's 9, and 6 more a level).
        static readonly (string Id, WindowType Window, int Slots, (int Wood, int Stone)[] Costs)[] s_Buildings =
        {
            ("Shelter", WindowType.Shelter, 12, new[] { (4, 0), (8, 4), (12, 8), (16, 12), (20, 16), (24, 20), (28, 24), (32, 28) }),
            ("Workshop", WindowType.Workshop, 14, new[] { (3, 1), (6, 4), (10, 8), (14, 12), (18, 16), (22, 20), (26, 24), (30, 28), (34, 32), (38, 36) }),
            ("Chest", WindowType.Chest, 15, new[] { (2, 0), (4, 2) }),
            ("Sign", WindowType.Sign, 0, new[] { (1, 0) }),
        };

        // Items by id and type: the burners' fuel and the campfire kit, the recipe's resources and tool, the meat that
        // roasts, the garden's seed (a quest item, given by the box beside the garden) and vegetable, the locked
        // vault's key (in the open vault), and the iron that the furnace smelts into steel.
        static readonly (string Id, ItemType Type, int Max)[] s_Items =
        {
            ("Wood", ItemType.Resource, 20), ("Stone", ItemType.Resource, 20), ("Campfire", ItemType.Buildable, 1),
            ("StoneAxe", ItemType.Tool, 1), ("RawMeat", ItemType.Ingridient, 5), ("Meat", ItemType.Consumable, 5),
            ("SeedCarrot", ItemType.Quest, 1), ("Carrot", ItemType.Consumable, 10), ("VaultKey", ItemType.Tool, 1),
            ("Iron", ItemType.Resource, 20), ("Steel", ItemType.Resource, 20),
        };

        public const string Vegetable = "Carrot";
        const int Beds = 3;

        // Adds the prefabs to the storage (items that another part already registered are left as they are), places
        // the garden, the vaults and the bag on the start tile, and gives the characters their recipes.
        public static void Register(PrefabStorage storage, IEnumerable<NetIdentity> characters)
        {
            var buildables = s_Buildings.Select(b => Building(b.Id, b.Id, b.Window, b.Slots, b.Costs)).ToList();
            // The campfire is the building "CampfireActive" (as its item, "Campfire", places it: the item id and "Active");
            // its own id is "Campfire", which the burner reads.
            buildables.Add(Burner("CampfireActive", "Campfire"));
            buildables.Add(Burner("Furnace", "Furnace"));
            buildables.Add(Burner("Fireplace", "Fireplace"));
            SignObjects.Register(buildables.First(b => b.name == "Sign"));
            WorldPrefabs.AddToGroup(storage, "Buildables", buildables.ToArray());

            // The items that the world already has (the trees' wood, the stones') stack as the recipes and costs count them.
            var known = WorldPrefabs.Group(storage, "Items").ToDictionary(p => p.name);
            foreach (var item in s_Items.Where(i => known.ContainsKey(i.Id)))
                Set(known[item.Id].GetComponent<ItemModel>(), "m_Max", item.Max);
            WorldPrefabs.AddToGroup(storage, "Items", s_Items.Where(i => !known.ContainsKey(i.Id)).Select(i => Item(i.Id, i.Type, i.Max)).ToArray());
            WorldPrefabs.AddToGroup(storage, "Items", new[] { Bag() });
            // The fire's warmth: the aura object that an AuraHolder takes from the pool.
            if (!WorldPrefabs.Group(storage, "Pool").Any(p => p.name == "Aura"))
                WorldPrefabs.AddToGroup(storage, "Pool", new[] { Aura() });
            WorldPrefabs.AddToGroup(storage, "Objects", new[] { Garden(), SeedBox(), Vault("Vault", false), Vault("LockedVault", true) });

            var crafts = Resources.Load<CraftSystemData>("Data/CraftSystemData");
            foreach (NetIdentity character in characters)
                Set(character.GetComponent<CraftSystem>(), "m_Data", crafts);

            TileTemplate start = WorldPrefabs.Group(storage, "Tiles").Select(p => p.GetComponent<TileTemplate>()).First(t => t.id == "Start-2");
            start.objects ??= new List<ObjectTemplate>();
            foreach (var (id, x, z) in new[] { ("Garden", -6f, 8f), ("SeedBox", -4f, 6f), ("Vault", 4f, 4f), ("LockedVault", 8f, 4f), ("Bag", 0f, 6f) })
                start.objects.Add(new ObjectTemplate { id = id, localPosition = new Vector3(x, 0f, z), localEulerAngles = Vector3.zero });
            CraftPlaces.Register(storage);
        }

        // A networked object of the world: its identity and its placement.
        internal static GameObject NetObject(string prefabId)
        {
            GameObject go = EngineLoop.NewPrefab(prefabId);
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            go.AddComponent<Sound>();
            return go;
        }

        // A building: its area, its model at each level (an animator each, the first one shown), its storage and the
        // usable that opens its window.
        static NetIdentity Building(string prefabId, string id, WindowType window, int slots, (int Wood, int Stone)[] costs, Type kind = null)
        {
            GameObject go = NetObject(prefabId);
            go.layer = LayerMask.NameToLayer("Building");
            go.AddComponent<CapsuleCollider>();
            var building = (Component)go.AddComponent(kind ?? typeof(Building));
            go.AddComponent<Inventory>();
            Set(building, "id", id);
            Set(building, "m_WindowType", window);
            Set(building, "m_InventorySize", slots);
            Set(building, "m_Costs", costs.Select(c => Cost(c.Wood, c.Stone)).ToArray());
            Set(building, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float>
            {
                { StatType.Health, 100f }, { StatType.HealthMax, 100f }, { StatType.Experience, 0f },
            }));
            Set(building, "m_Images", costs.Select(_ => BlankSprite()).ToArray());
            var levels = new Animator[costs.Length];
            for (int i = 0; i < costs.Length; i++)
            {
                var level = new GameObject("Level" + (i + 1), typeof(Animator), typeof(MeshRenderer));
                level.transform.SetParent(go.transform, false);
                level.SetActive(i == 0);
                levels[i] = level.GetComponent<Animator>();
            }
            Set(building, "m_Levels", levels);
            if (kind == null)
                go.AddComponent<BuildingUsable>();
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // A fire: a building that burns wood, warms those around it and roasts what is put on it.
        static NetIdentity Burner(string prefabId, string id)
        {
            NetIdentity burner = Building(prefabId, id, WindowType.None, 0, new[] { (3, 0) }, typeof(Burner));
            burner.gameObject.AddComponent<BurnerUsableCmd>();
            FillTree(burner.gameObject);
            return burner;
        }

        internal static Cost Cost(int wood, int stone)
        {
            var cost = new Cost();
            Set(cost, "wood", (ObscuredInt)wood);
            Set(cost, "stone", (ObscuredInt)stone);
            return cost;
        }

        static NetIdentity Item(string id, ItemType type, int max)
        {
            NetIdentity item = WorldPrefabs.Item(id, type);
            // Thrown (as a roasted item is), it flies as a body with its trail, and lying it is picked up as the start's
            // items are (it had no usable box, so the snow pile's iron or the fire's meat could not be taken).
            Items.Pickable(item.gameObject);
            FillTree(item.gameObject);
            Set(item.GetComponent<ItemModel>(), "m_Max", max);
            return item;
        }

        // The garden: its controller with the plants' growing times and the kitchen's recipes, the seed bed, and the
        // beds where the vegetable grows (each its own sub-identity, named by the place id that the code reads), in a
        // row 2 m north of the seed bed, 1.5 m apart.
        static NetIdentity Garden()
        {
            GameObject go = NetObject("Garden");
            var controller = go.AddComponent<GardenController>();
            Set(controller, "m_GardenSystem", Resources.Load<GardenSystem>("Data/GardenSystem"));
            var subIdentities = go.AddComponent<NetSubIdentityManager>();
            var subIds = new List<NetSubIdentityId>();

            GameObject bed = SubIdentity(go.transform, "Gardener", subIds);
            var gardener = bed.AddComponent<Gardener>();
            bed.AddComponent<Sound>();
            Set(gardener, "VegetableId", Vegetable);
            bed.layer = LayerMask.NameToLayer("Usable");
            Set(gardener, "fCollider", bed.AddComponent<BoxCollider>());
            Set(gardener, "sCollider", new GameObject("Planted", typeof(BoxCollider)) { transform = { parent = bed.transform }, layer = bed.layer }.GetComponent<BoxCollider>());
            var holder = new GameObject("Plants");
            holder.transform.SetParent(go.transform, false);
            Set(gardener, "plantsHolder", holder);
            for (int i = 0; i < Beds; i++)
            {
                GameObject place = SubIdentity(holder.transform, Vegetable + i, subIds);
                place.transform.localPosition = new Vector3(1.5f * (i - 1), 0f, 2f);
                var plants = place.AddComponent<Plants>();
                place.AddComponent<BoxCollider>();
                plants.vegetableId = Vegetable;
                plants.placeId = Vegetable + i;
                plants.plantStates = new List<GameObject>();
                for (int s = 0; s < 3; s++)
                {
                    var state = new GameObject("Stage" + s);
                    state.transform.SetParent(place.transform, false);
                    plants.plantStates.Add(state);
                }
                plants.GrowedItems = new List<GameObject> { new GameObject(Vegetable) { transform = { parent = plants.plantStates[2].transform } } };
            }
            Set(subIdentities, "m_SubIdentites", subIds);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        static NetIdentity Aura()
        {
            GameObject go = EngineLoop.NewPrefab("Aura");
            // A trigger volume, out of the mouse's ray (as the creatures' detection is): the fire's warmth around it hid
            // what the mouse aimed at near it behind the fire.
            go.layer = LayerMask.NameToLayer("Ignore Raycast");
            go.AddComponent<NetIdentity>();
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<EffectAura>().id = "Aura";
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // The box of seeds beside the garden: using it gives the seed.
        static NetIdentity SeedBox()
        {
            GameObject go = NetObject("SeedBox");
            UsableBox(go);
            Set(go.AddComponent<ItemGiver>(), "itemId", "Seed" + Vegetable);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        internal static GameObject SubIdentity(Transform parent, string name, List<NetSubIdentityId> subIds)
        {
            var go = new GameObject(name, typeof(NetIdentity));
            go.transform.SetParent(parent, false);
            var subId = go.AddComponent<NetSubIdentityId>();
            Set(subId, "m_SubId", (ushort)(subIds.Count + 1));
            subIds.Add(subId);
            return go;
        }

        // A vault: searched once (tinkering), then its window shows what its loot template rolled. The locked one opens
        // with its key, dragged onto it.
        static NetIdentity Vault(string prefabId, bool locked)
        {
            GameObject go = NetObject(prefabId);
            UsableBox(go);
            go.AddComponent<Inventory>();
            go.AddComponent<TinkeringBehaviour>();
            var lockable = go.AddComponent<LockableBehaviour>();
            var vault = go.AddComponent<Vault>();
            Set(vault, "m_InventorySize", 6);
            Set(vault, "m_FixedItemsList", new List<ItemEntry> { new ItemEntry { ItemId = locked ? "Meat" : "VaultKey", SpawnCount = 1 } });
            Set(vault, "m_LootTemplate", Resources.Load<VaultLootTemplate>("Data/VaultLootTemplate"));
            Set(lockable, "m_IsLockedInit", locked);
            Set(lockable, "m_UnlockConditions", new List<LockingCondition>
            {
                new LockingCondition { ItemInteractionType = LockerItemInteractionType.DragItemCheck, SearchMethod = LockerItemSearchMethod.ByID, RequiredItemId = "VaultKey", CountNeeded = 1 },
            });
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // A bag lying in the world: opened, it gives one of its items.
        static NetIdentity Bag()
        {
            GameObject go = NetObject("Bag");
            UsableBox(go);
            go.AddComponent<Rigidbody>();
            go.AddComponent<Animator>();
            var bag = go.AddComponent<Bag>();
            bag.id = "Bag";
            Set(bag, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 100f }, { StatType.HealthMax, 100f } }));
            Set(bag, "m_dropList", new List<string> { "RawMeat", "Wood" });
            var terminal = go.AddComponent<BagTerminal>();
            SeesUsables(terminal);
            Set(terminal, "m_State", TerminalState.Active);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // On the usable layer, as tall as the terminals' sight line from the player's eyes reaches it.
        internal static void UsableBox(GameObject go)
        {
            go.layer = LayerMask.NameToLayer("Usable");
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 2f, 1f);
            box.center = new Vector3(0f, 1f, 0f);
        }

        // A terminal whose sight line from the player's eyes meets the usable layer.
        internal static void SeesUsables(Component terminal) => Set(terminal, "m_LayerMask", (LayerMask)LayerMask.GetMask("Usable"));
    }
}

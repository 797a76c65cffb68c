// The food, the healing and the found things that the code handles by id (group "Items"): the bandages and salves that
// the workshop crafts (Anna's own forms too), the found mushrooms and potato, the salad and roasted potato that the
// garden's kitchen cooks (the kitchen stands by the garden; its window's rows are built here), Kennicott's cocktail that
// lies in the dark matter lab (SideQuest-8), the berry bush of the start tile (its berries are picked as Berries), the
// cave diamond that lies in the cave behind the submarine's blockade (SideQuest-17), the scrap; the shelter's residues
// on the start tile (opened, they spill all they hold); on the car quest's tile (SideQuest-14) a broken vehicle,
// searched for scrap, and an armed tripwire trap (walked into, it blows up; disarmed by tinkering, it gives scrap); the
// phantom's and the smoke guy's touch (their aura) and its visual effect on the player; the poisons for a weapon (in
// the vaults' loot). Their art is missing.
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class FoodAndFinds
    {
        static readonly (string Id, ItemType Type, int Max)[] s_Items =
        {
            ("Bandage", ItemType.Consumable, 5), ("BandageAnna", ItemType.Consumable, 5), ("Bandage2", ItemType.Consumable, 5),
            ("Bandage2Anna", ItemType.Consumable, 5), ("HealingSalve", ItemType.Consumable, 5), ("HealingSalveAnna", ItemType.Consumable, 5),
            ("Mushrooms", ItemType.Consumable, 10), ("Potato", ItemType.Consumable, 10), ("Salad", ItemType.Consumable, 5),
            ("RoastedPotato", ItemType.Consumable, 5),
            ("DanielCocktail", ItemType.Consumable, 1), ("BerriesFake", ItemType.Consumable, 1), ("CaveDiamond", ItemType.Weapon, 1),
            ("Scrap", ItemType.Resource, 20), ("Poison", ItemType.Chargable, 1), ("PoisonedWeapon", ItemType.Chargable, 1),
        };

        // Where the tiles hold them: (tile, id, place).
        static readonly (string Tile, string Id, float X, float Z)[] s_Placed =
        {
            ("Start-2", "BerriesFake", 2f, 10f), ("Start-2", "Mushrooms", 4f, 10f), ("Start-2", "Residues", -12f, -4f),
            ("SideQuest-8", "DanielCocktail", 4f, -6f), ("SideQuest-17", "CaveDiamond", 0f, 24f),
        };

        public static void Register(PrefabStorage storage)
        {
            var known = WorldPrefabs.Group(storage, "Items").Select(p => p.name).ToList();
            WorldPrefabs.AddToGroup(storage, "Items", s_Items.Where(i => !known.Contains(i.Id))
                .Select(i => Items.Item(i.Id, i.Type, i.Max, new ItemTag[0])).ToArray());
            Items.SetFakeObject(storage, "CaveDiamond", Items.Fake("CaveDiamond"));
            // The poisons are used three times each (their charges are their health).
            foreach (NetIdentity poison in WorldPrefabs.Group(storage, "Items").Where(p => p.name.StartsWith("Poison")))
                Set(poison.GetComponent<ItemModel>(), "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 3f }, { StatType.HealthMax, 3f } }));
            WorldPrefabs.AddToGroup(storage, "Items", Residues());
            WorldPrefabs.AddToGroup(storage, "Pool", PhantomEffect());
            // The phantom and the smoke guy touch the players near them with their own effect (their aura).
            foreach (NetIdentity creature in WorldPrefabs.Group(storage, "Creatures").Where(c => c.name == "Phantom" || c.name == "Smokeguy"))
                Set(creature.GetComponent<AuraHolder>(), "m_BaseAuras", new[] { new AuraEffect { id = creature.name, range = 3f, target = AuraTarget.Player } });
            foreach (var (tileId, id, x, z) in s_Placed)
                (Tile(storage, tileId).objects ??= new List<ObjectTemplate>())
                    .Add(new ObjectTemplate { id = id, localPosition = new Vector3(x, 0f, z), localEulerAngles = Vector3.zero });
            Kitchen(WorldPrefabs.Group(storage, "Objects").First(o => o.name == "Garden"));
            TileTemplate cars = Tile(storage, "SideQuest-14");
            BrokenVehicle(cars, new Vector3(-10f, 0f, -6f));
            Tripwire(cars, new Vector3(10f, 0f, -6f));
            FillTree(cars.gameObject);
        }

        static TileTemplate Tile(PrefabStorage storage, string id) =>
            WorldPrefabs.Group(storage, "Tiles").Select(p => p.GetComponent<TileTemplate>()).First(t => t.id == id);

        // What is left of a shelter: a bag whose id names the residues, so that opened it throws out all it holds.
        static NetIdentity Residues()
        {
            GameObject go = Buildables.NetObject("Residues");
            Buildables.UsableBox(go);
            go.AddComponent<Rigidbody>();
            go.AddComponent<Animator>();
            var bag = go.AddComponent<Bag>();
            bag.id = "Residues";
            Set(bag, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 100f }, { StatType.HealthMax, 100f } }));
            Set(bag, "m_dropList", new List<string> { "Wood", "Stone", "Bandage" });
            var terminal = go.AddComponent<BagTerminal>();
            Buildables.SeesUsables(terminal);
            Set(terminal, "m_State", TerminalState.Active);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // The garden's kitchen, 3 m south of its seed bed: used, it opens the kitchen's window with the garden's recipes.
        static void Kitchen(NetIdentity garden)
        {
            var manager = garden.GetComponent<NetSubIdentityManager>();
            var subIds = (List<NetSubIdentityId>)typeof(NetSubIdentityManager)
                .GetField("m_SubIdentites", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manager);
            GameObject go = Buildables.SubIdentity(garden.transform, "Kitchen", subIds);
            go.transform.localPosition = new Vector3(0f, 0f, -3f);
            Buildables.UsableBox(go);
            go.AddComponent<Sound>();
            Component kitchen = Add(go, "Blue.Kitchen");
            Set(kitchen, "m_GardenController", garden.GetComponent<GardenController>());
            Buildables.SeesUsables(kitchen);
            Set(kitchen, "m_State", TerminalState.Active);
            FillTree(go);
        }

        // A row of the kitchen's window: the recipe's title and icon on the button that cooks it, and the bar of its
        // cooking.
        internal static AutoKitchenReciept KitchenReciept()
        {
            GameObject go = EngineLoop.NewPrefab("KitchenReciept");
            go.AddComponent<RectTransform>();
            var row = go.AddComponent<AutoKitchenReciept>();
            Set(row, "m_Selectable", (OutlineSelectable)Add(go, "BrandNewUI.OutlineSelectable"));
            Set(row, "m_Title", MenuScenes.Label(go.transform, "Title", "", true));
            Set(row, "m_Icon", Obj("Icon", go.transform).AddComponent<UnityEngine.UI.Image>());
            Set(row, "m_Fill", Obj("Fill", go.transform).AddComponent<UnityEngine.UI.Image>());
            FillTree(go);
            return row;
        }

        // A broken vehicle: searched (tinkering), it gives its scrap once, then stands as an obstacle.
        static void BrokenVehicle(TileTemplate tile, Vector3 at)
        {
            var vehicle = WorldObjects.AddTerminal<BrokenVenhicleTerminal>(tile, "BrokenVehicle", at);
            vehicle.gameObject.AddComponent<TinkeringBehaviour>();
            Buildables.SeesUsables(vehicle);
            Set(vehicle, "m_State", TerminalState.NonActive);
            Set(vehicle, "PossibleItems", new List<PossibleItemEntry> { new PossibleItemEntry { ItemId = "Scrap", SpawnCount = 2, Chance = 1 } });
        }

        // A tripwire trap: its wire a trigger that a body walking into it sets off (the explosive blows up 1.5 s later and
        // hurts what is within 4 m); used while armed, it is disarmed by tinkering.
        static void Tripwire(TileTemplate tile, Vector3 at)
        {
            var trap = WorldObjects.AddTerminal<TripwireTrap>(tile, "TripwireTrap", at);
            // The wire: a trigger across the way at knee height, out of the mouse's ray; the trap's still body takes its
            // messages.
            trap.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            var wire = Obj("Wire", trap.transform).AddComponent<BoxCollider>();
            wire.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            wire.isTrigger = true;
            wire.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            wire.size = new Vector3(4f, 0.2f, 0.2f);
            trap.gameObject.AddComponent<TinkeringBehaviour>();
            wire.gameObject.AddComponent<Animator>();
            Set(trap, "m_ExplosiveObject", Obj("Explosive", trap.transform));
            Set(trap, "m_ExplosionRadius", 4f);
            Set(trap, "m_ExplosionDamage", 30f);
        }

        // The phantom's mark on a player that it touched (the effects "Phantom" and "Smokeguy"), from the pool.
        static NetIdentity PhantomEffect()
        {
            GameObject go = EngineLoop.NewPrefab("PhantomEffect");
            go.AddComponent<NetIdentity>();
            go.AddComponent<VisualEffect>().id = "PhantomEffect";
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }
    }
}

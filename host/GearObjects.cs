// The traps and the gear that the code handles by id. The traps are items of the workshop's recipes (Data/
// CraftSystemData.json, type Trap); used from the hot bar, each places its building "<id>Active" (its ghost follows the
// aimed point as the build menu's do): a Trap whose id is its effect (Data/Effects.xml: "AdvancedTrapActive" ... , which
// AntiTrap blocks), or the hologram, a decoy that the creatures hunt instead of the player. The gear lies on the start
// tile east of the players' start places: the revolver and the shotgun with their ammunition as the world holds it (a
// box that becomes a full stack when picked up), the bone knife, the crowbar and the Vapor3 armour set, the lighter,
// the pouch, the second torch, the flare gun with the flare that it shoots, and the rad can; the workshop makes the
// flashlight (lit, held or lying, it runs out and becomes an empty one). Each is an item of the "Items" group as
// Items builds them; the art is missing.
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class GearObjects
    {
        // The traps of the workshop (items) and the hologram; the building of each is its id and "Active".
        public static readonly string[] Traps = { "AdvancedTrap", "IronTrap", "SpikedTrap", "SteelTrap", "ElectricTrap", "RabbitTrap" };
        public const string Hologram = "HologramTrap";

        // Id, type, stack, tags, and the place on the start tile (x, z; none for what the world does not hold).
        static readonly (string Id, ItemType Type, int Max, ItemTag[] Tags, float X, float Z)[] s_Gear =
        {
            ("Revolver", ItemType.Weapon, 1, new ItemTag[0], 12f, -4f), ("RevolverAmmoEnvironment", ItemType.Arrow, 12, new ItemTag[0], 12f, -2f),
            ("Shotgun", ItemType.Weapon, 1, new ItemTag[0], 12f, 0f), ("ShotgunAmmoEnvironment", ItemType.Arrow, 8, new ItemTag[0], 12f, 2f),
            ("BoneKnife", ItemType.Weapon, 1, new[] { ItemTag.Throwable }, 14f, -4f), ("Crowbar", ItemType.Weapon, 1, new ItemTag[0], 14f, -2f),
            ("Vapor3Helmet", ItemType.Helm, 1, new ItemTag[0], 14f, 0f), ("Vapor3Armor", ItemType.Armor, 1, new ItemTag[0], 14f, 2f),
            ("Vapor3Boots", ItemType.Boots, 1, new ItemTag[0], 14f, 4f), ("Lighter", ItemType.Tool, 1, new ItemTag[0], 16f, -4f),
            ("Pouch", ItemType.Tool, 1, new ItemTag[0], 16f, -2f), ("Torch2", ItemType.Weapon, 1, new ItemTag[0], 16f, 0f),
            ("FlareGun", ItemType.Consumable, 1, new ItemTag[0], 16f, 4f),
            ("RadCan", ItemType.Throwing, 3, new ItemTag[0], 16f, 6f),
            ("RevolverAmmo", ItemType.Arrow, 12, new ItemTag[0], float.NaN, 0f), ("ShotgunAmmo", ItemType.Arrow, 8, new ItemTag[0], float.NaN, 0f),
            ("FlashlightOn", ItemType.Weapon, 1, new ItemTag[0], float.NaN, 0f), ("FlashlightOff", ItemType.Weapon, 1, new ItemTag[0], float.NaN, 0f),
        };

        // The weapons whose model the hand holds.
        static readonly string[] s_Held = { "Revolver", "Shotgun", "BoneKnife", "Crowbar", "Torch2", "FlashlightOn", "FlashlightOff" };

        public static void Register(PrefabStorage storage)
        {
            var items = Traps.Append(Hologram).Select(id => Items.Item(id, ItemType.Buildable, 1, new ItemTag[0])).ToList();
            items.AddRange(s_Gear.Select(g => Items.Item(g.Id, g.Type, g.Max, g.Tags)));
            // The lit flashlight's charge runs out in the hand or on the ground.
            NetIdentity flashlight = items.First(i => i.name == "FlashlightOn");
            Set(flashlight.gameObject.AddComponent<FlashlightItem>(), "m_Data", new FlashlightItemComponent());
            FillTree(flashlight.gameObject);
            WorldPrefabs.AddToGroup(storage, "Items", items.ToArray());
            foreach (string id in s_Held)
                Items.SetFakeObject(storage, id, Items.Fake(id));

            var buildings = Traps.Select(id => Trap(id + "Active")).ToList();
            buildings.Add(HologramDecoy());
            WorldPrefabs.AddToGroup(storage, "Buildables", buildings.ToArray());
            WorldPrefabs.AddToGroup(storage, "Objects", Flare());

            TileTemplate start = WorldPrefabs.TileOf(storage, "Start-2");
            foreach (var g in s_Gear.Where(g => !float.IsNaN(g.X)))
                start.objects.Add(new ObjectTemplate { id = g.Id, localPosition = new Vector3(g.X, 0f, g.Z), localEulerAngles = Vector3.zero });
        }

        // The ghosts of the buildings that the trap items place, beside the build menu's.
        public static void Ghosts(PlayerUIRoot uiRoot)
        {
            var placement = uiRoot.GetComponentInChildren<PlayerBuildingUIController>(true);
            var ghosts = (List<FakeBuildable>)typeof(PlayerBuildingUIController).GetField("m_FakeBuildablePrefabs",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(placement);
            ghosts.AddRange(Traps.Append(Hologram).Select(id => BuildMenu.Ghost(id + "Active", 1)));
        }

        // A trap that its item places: as the build menu's trap, with no cost of its own (the item is spent); its id is
        // its building's, the effect that it gives what walks in.
        static NetIdentity Trap(string id)
        {
            NetIdentity trap = Creatures.Trap(id);
            Set(trap.GetComponent<Trap>(), "m_Costs", new Cost[0]);
            return trap;
        }

        // The hologram: a building with the player's look whose Attractor shows it to the creatures as prey nearer than
        // its owner; bitten to death, it goes.
        static NetIdentity HologramDecoy()
        {
            GameObject go = Buildables.NetObject(Hologram + "Active");
            // On the creatures' layer: a bite hurts a building only there.
            go.layer = LayerMask.NameToLayer("Enemy");
            go.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
            // A kinematic body: the creatures' eyes (a trigger) see what has one.
            go.AddComponent<Rigidbody>().isKinematic = true;
            var hologram = go.AddComponent<HologramTrap>();
            hologram.id = Hologram;
            Set(hologram, "m_Costs", new Cost[0]);
            Set(hologram, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 30f }, { StatType.HealthMax, 30f } }));
            var level = new GameObject("Level1", typeof(Animator), typeof(MeshRenderer));
            level.transform.SetParent(go.transform, false);
            Set(hologram, "m_Levels", new[] { level.GetComponent<Animator>() });
            var meshes = new List<PlayerHologramMesh>();
            foreach (PlayerCharacter character in WorldScene.Characters)
            {
                var mesh = new GameObject(character.ToString(), typeof(MeshRenderer));
                mesh.transform.SetParent(go.transform, false);
                meshes.Add(new PlayerHologramMesh { Character = character, MeshObject = mesh });
            }
            Set(hologram, "m_PlayerHolograms", meshes);
            Set(go.AddComponent<Attractor>(), "Enemies", new List<AttractorEnemy>
            {
                new AttractorEnemy { ID = Creatures.Crab, Type = TargetType.EasyEnemy, VisionRadius = 15f, SmellRadius = 10f, TouchRadius = 2.5f },
                new AttractorEnemy { ID = Creatures.Wolf, Type = TargetType.EasyEnemy, VisionRadius = 15f, SmellRadius = 10f, TouchRadius = 2.5f },
            });
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // The flare that the flare gun shoots up: its placement, its light, its body (no gravity: it rises until it stops
        // above 30 m).
        static NetIdentity Flare()
        {
            GameObject go = EngineLoop.NewPrefab("FlareGunBullet");
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<FlareGunBulletScript>();
            Obj("Light", go.transform).AddComponent<Light>();
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }
    }
}

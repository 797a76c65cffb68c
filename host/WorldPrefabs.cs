// The prefabs that a new game instantiates, registered in the game's PrefabStorage under their ids and groups as the
// game registers them: the tile templates that world generation places, the characters, and the starting item. They
// are the objects with the components and fields that the code expects; their art is missing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class WorldPrefabs
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Register()
        {
            var storage = (PrefabStorage)Assets.PrefabStorage;
            if (storage == null)
                return;
            // The custom tiles of the world settings (start, home, hub) and one simple tile that fills the rest.
            AddToGroup(storage, "Tiles",
                Tile("Start-2", TileType.Custom), Tile("HomeTutorial", TileType.Custom), Tile("Hub-1", TileType.Custom),
                Tile("Simple-1", TileType.Simple));
            AddToGroup(storage, "Items", Item("EnergyBar", ItemType.Consumable));
            var players = new List<NetIdentity>();
            foreach (PlayerCharacter character in WorldScene.Characters)
                players.Add(Character(character.ToString()));
            AddToGroup(storage, "Players", players.ToArray());
            WorldObjects.Register(storage);
            Items.Register(storage);
            TamingObjects.Register(storage);
            Buildables.Register(storage, players);
            QuestObjects.Register(storage);
            TutorialObjects.Register(storage);
            Creatures.Register(storage, players);
            PetObjects.Register(storage);
            DummyObjects.Register(storage);
            MoreCreatures.Register(storage, players);
            EndingObjects.Register(storage);
            SideQuestObjects.Register(storage);
            Weapons.Register(storage);
            FetchQuestObjects.Register(storage);
            WorldObjects2.Register(storage);
            GearObjects.Register(storage);
            FoodAndFinds.Register(storage);
            CrystalObjects.Register(storage);
            ReviveObjects.Register(players);
            PrefabStorage.instance = storage;
        }

        internal static NetIdentity Tile(string id, TileType type)
        {
            GameObject go = EngineLoop.NewPrefab(id);
            go.AddComponent<NetIdentity>();
            var tile = go.AddComponent<TileTemplate>();
            go.AddComponent<Sound>();
            tile.id = id;
            tile.trueId = id;
            tile.type = type;
            // The ground: a box the tile's size whose top is at height 0, that the player stands on.
            var ground = new GameObject("Ground", typeof(BoxCollider));
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.transform.SetParent(go.transform, false);
            var box = ground.GetComponent<BoxCollider>();
            box.size = new Vector3(TileTemplate.size, 1f, TileTemplate.size);
            box.center = new Vector3(0f, -0.5f, 0f);
            Navigation.Surface(go);
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        internal static NetIdentity Item(string id, ItemType type)
        {
            GameObject go = EngineLoop.NewPrefab(id);
            go.AddComponent<NetIdentity>();
            var model = go.AddComponent<ItemModel>();
            model.id = id;
            Set(model, "m_Type", type);
            // The art is missing: a blank icon under the item's name.
            Sprite icon = BlankSprite();
            icon.name = id;
            Set(model, "m_Icon", icon);
            Set(model, "stats", Stats(new Dictionary<StatType, float> { { StatType.Health, 100f }, { StatType.HealthMax, 100f } }));
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // A character: the player with its networked parts, and its inventory as a sub-identity (a child with its own
        // record, which the player's NetSubIdentityManager creates).
        static NetIdentity Character(string id)
        {
            GameObject go = EngineLoop.NewPrefab(id);
            go.AddComponent<NetIdentity>();
            var player = go.AddComponent<Player>();
            Set(player, "stats", PlayerStats());
            FirstOfItsKind(player, typeof(NetBehaviour));
            foreach (Type part in new[]
                     {
                         typeof(NetTransformBehaviour), typeof(CharacterController), typeof(NetAnimatorBehaviour),
                         typeof(PlayerControl), typeof(PlayerExperience), typeof(PlayerSkills), typeof(Equipment), typeof(PlayerCmdUsable),
                         typeof(CraftSystem), typeof(NewTutorial), typeof(PlayerQuestSystem), typeof(LocalQuestStorage),
                         typeof(QuestTracker), typeof(PlayerStateController), typeof(PlayerWindows), typeof(TutorialHintSystem),
                         typeof(SteamAchievements), typeof(MindSystem), typeof(PlayerTinkeringController), typeof(PlayerBuildings),
                         typeof(PlayerCreatures), typeof(LocalNavMeshBuilder), typeof(Sound), typeof(Attractor), typeof(MapObject),
                     })
                go.AddComponent(part);
            // The body's capsule stands on the character's feet (its position).
            go.GetComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            // Hunger and cold are the character's base effects (Data/Effects.xml).
            Set(player, "m_BaseEffects", new List<string> { "Starvation", "Cold" });
            // The mounts of the equipment: the right arm, the palms and the chest.
            var equipment = go.GetComponent<Equipment>();
            foreach (string mount in new[] { "m_ArmRight", "m_PalmLeft", "m_PalmRight", "m_ChestGrip" })
                Set(equipment, mount, Mount(go.transform, ObjectName(mount)));
            Set(go.GetComponent<MindSystem>(), "m_DataText", Resources.Load<TextAsset>("Data/Minds"));
            Set(go.GetComponent<LocalQuestStorage>(), "m_QuestsXML", Resources.Load<TextAsset>("Data/LocalQuests"));
            // The pet's name, shown over it: a text mesh.
            GameObject petName = EngineLoop.NewPrefab("CreatureName");
            petName.AddComponent<TextMesh>();
            Set(go.GetComponent<PlayerCreatures>(), "m_TextMeshPrefab", petName);
            new GameObject("Model", typeof(AnimationHealper), typeof(Animator)).transform.SetParent(go.transform, false);
            Animators.Character(go);
            // The detection sphere is a trigger that the aim's and the placement's rays pass through.
            var detection = new GameObject("Detection", typeof(SphereCollider), typeof(PlayerDetection)) { layer = LayerMask.NameToLayer("Ignore Raycast") };
            detection.GetComponent<SphereCollider>().isTrigger = true;
            detection.transform.SetParent(go.transform, false);
            // The player's own manager, which moves its records (the inventory's) to the player's tile as it walks.
            var subIdentities = (NetSubIdentityManager)Add(go, "NetObjects.PlayerSubIdentityManager");
            Items.Character(go);

            var inventory = new GameObject("Inventory", typeof(NetIdentity));
            inventory.transform.SetParent(go.transform, false);
            var subId = inventory.AddComponent<NetSubIdentityId>();
            Set(subId, "m_SubId", (ushort)1);
            inventory.AddComponent<PlayerInventory>();
            Items.Spoilage<InventorySpoilageController>(inventory, ItemEnviromentType.Inventory);
            Set(subIdentities, "m_SubIdentites", new List<NetSubIdentityId> { subId });
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // An empty transform of the model at the height of a hand or the chest; the palms ahead of the body, where the
        // hands strike (as the bare hand's attack box, host/Creatures.cs).
        static Transform Mount(Transform model, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(model, false);
            go.transform.localPosition = new Vector3(0f, name == "ChestGrip" ? 1.3f : 1f, name.StartsWith("Palm") ? 0.8f : 0f);
            return go.transform;
        }

        // Moves the component above the others of that kind on its object, as a designer orders them in the editor: the
        // engine adds the parts that a component requires before it, and the code looks the player up as the first
        // networked part of its object.
        static void FirstOfItsKind(Component component, Type kind)
        {
            var components = (IList)typeof(GameObject).GetField("m_Components", Fields).GetValue(component.gameObject);
            components.Remove(component);
            int first = 0;
            while (first < components.Count && !kind.IsInstanceOfType(components[first]))
                first++;
            components.Insert(first, component);
        }

        // The designers' stats of a character: the vitals full, eight inventory slots, the percentages (damage, cost,
        // durability, extraction, learning) at 100, working speeds and ranges; the bonuses that equipment and skills add
        // (armour, resistances, stores, evasion, ...) at 0.
        static List<Stat> PlayerStats()
        {
            var values = new Dictionary<StatType, float>
            {
                { StatType.Health, 100f }, { StatType.HealthMax, 100f }, { StatType.Stamina, 100f }, { StatType.StaminaMax, 100f },
                { StatType.Warm, 100f }, { StatType.WarmMax, 100f }, { StatType.Satiety, 100f }, { StatType.SatietyMax, 100f },
                { StatType.Slots, 8f }, { StatType.Speed, 5f }, { StatType.DamageMin, 5f }, { StatType.DamageMax, 10f },
                { StatType.DamageModifier, 100f }, { StatType.RangeModifier, 100f }, { StatType.AttackSpeed, 100f },
                { StatType.CritChance, 5f }, { StatType.CritModifier, 150f }, { StatType.StaminaRecovery, 10f },
                { StatType.SprintStamina, 10f }, { StatType.StrongAttackStaminaCost, 40f }, { StatType.StrongAttackStaminaCharge, 60f },
                { StatType.BuildCost, 100f }, { StatType.CraftCost, 100f }, { StatType.SkillLearning, 100f },
                { StatType.ItemDurability, 100f }, { StatType.WoodExtraction, 100f }, { StatType.StoneExtraction, 100f },
                { StatType.CrystalExtraction, 100f }, { StatType.DarkCrystalExctraction, 100f }, { StatType.Detection, 20f },
                { StatType.TargetLockDistance, 10f }, { StatType.AttackRange, 2f },
            };
            foreach (StatType type in Enum.GetValues(typeof(StatType)))
                values.TryAdd(type, 0f);
            return Stats(values);
        }

        internal static List<Stat> Stats(Dictionary<StatType, float> values)
        {
            var stats = new List<Stat>();
            foreach (var pair in values)
            {
                var stat = new Stat(pair.Key);
                stat.value = pair.Value;
                // Loaded from the prefab, the value becomes the stat's default.
                ((ISerializationCallbackReceiver)stat).OnAfterDeserialize();
                stats.Add(stat);
            }
            return stats;
        }

        // The prefabs of the group of that id in the storage's serialized data.
        internal static IEnumerable<NetIdentity> Group(PrefabStorage storage, string groupId)
        {
            var groups = (IList)typeof(PrefabStorage).GetField("m_GroupData", Fields).GetValue(storage);
            Type groupType = groups.GetType().GetGenericArguments()[0];
            foreach (object g in groups)
                if ((string)groupType.GetField("GroupId").GetValue(g) == groupId)
                    foreach (object entry in (Array)groupType.GetField("PrefabData").GetValue(g))
                        yield return (NetIdentity)entry.GetType().GetField("Prefab").GetValue(entry);
        }

        // The tile of that id among the storage's tiles.
        internal static TileTemplate TileOf(PrefabStorage storage, string id) =>
            Group(storage, "Tiles").First(t => t.name == id).GetComponent<TileTemplate>();

        // Adds the prefabs to the group of that id (a new group when there is none) of the storage's serialized data.
        internal static void AddToGroup(PrefabStorage storage, string groupId, params NetIdentity[] prefabs)
        {
            var groups = (IList)typeof(PrefabStorage).GetField("m_GroupData", Fields).GetValue(storage);
            Type groupType = groups.GetType().GetGenericArguments()[0];
            Type dataType = groupType.GetField("PrefabData").FieldType.GetElementType();
            object group = null;
            foreach (object g in groups)
                if ((string)groupType.GetField("GroupId").GetValue(g) == groupId)
                    group = g;
            if (group == null)
            {
                group = System.Activator.CreateInstance(groupType, true);
                groupType.GetField("GroupId").SetValue(group, groupId);
                groupType.GetField("PrefabData").SetValue(group, Array.CreateInstance(dataType, 0));
                groups.Add(group);
            }
            var old = (Array)groupType.GetField("PrefabData").GetValue(group);
            Array data = Array.CreateInstance(dataType, old.Length + prefabs.Length);
            Array.Copy(old, data, old.Length);
            for (int i = 0; i < prefabs.Length; i++)
            {
                object entry = System.Activator.CreateInstance(dataType, true);
                dataType.GetField("PrefabId").SetValue(entry, prefabs[i].name);
                dataType.GetField("Prefab").SetValue(entry, prefabs[i]);
                dataType.GetField("SubObjects").SetValue(entry, new GameObject[0]);
                data.SetValue(entry, old.Length + i);
            }
            groupType.GetField("PrefabData").SetValue(group, data);
        }
    }
}

// The crafting part's places in the world, as the designers' tiles hold them: a snow pile on the start tile (searched,
// it throws out its loot) and, in the hub, the workbench (the workshop's recipes away from the workshop) and the
// training terminal (the shelter's skills away from the shelter).
using System.Collections.Generic;
using BrandNewUI;
using Hub;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class CraftPlaces
    {
        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Objects", new[] { SnowPile() });
            TileTemplate start = Tile(storage, "Start-2");
            start.objects.Add(new ObjectTemplate { id = "SnowPile", localPosition = new Vector3(8f, 0f, -8f), localEulerAngles = Vector3.zero });

            TileTemplate hub = Tile(storage, "Hub-1");
            HubTerminal<Workbench>(hub, "Workbench", new Vector3(4f, 0f, -6f), "Interface:Workbench");
            HubTerminal<TrainingTerminal>(hub, "TrainingTerminal", new Vector3(8f, 0f, -6f), "Interface:TrainingTerminal");
            FillTree(hub.gameObject);
        }

        // A terminal of the hub whose name shows over it.
        static void HubTerminal<T>(TileTemplate hub, string name, Vector3 at, string popup) where T : Component
        {
            T terminal = WorldObjects.AddTerminal<T>(hub, name, at);
            Buildables.SeesUsables(terminal);
            Set(terminal, "m_Popup", popup);
        }

        static TileTemplate Tile(PrefabStorage storage, string id)
        {
            foreach (NetIdentity prefab in WorldPrefabs.Group(storage, "Tiles"))
                if (prefab.name == id)
                    return prefab.GetComponent<TileTemplate>();
            throw new System.ArgumentException("no tile template " + id);
        }

        // A snow pile: the mound ("Snow_Pillow", over which the loot is thrown) and the pile that is searched, its own
        // record, with what it may hold and what shows once it is broken. A pile of a zone with creatures may hide one.
        static NetIdentity SnowPile()
        {
            GameObject go = Buildables.NetObject("SnowPile");
            var subIds = new List<NetSubIdentityId>();
            GameObject pile = Buildables.SubIdentity(go.transform, "SnowPileTerminal", subIds);
            Set(go.AddComponent<NetSubIdentityManager>(), "m_SubIdentites", subIds);
            var mound = new GameObject("Snow_Pillow", typeof(BoxCollider));
            mound.transform.SetParent(go.transform, false);
            mound.GetComponent<BoxCollider>().center = new Vector3(0f, 0.25f, 0f);
            mound.GetComponent<BoxCollider>().size = new Vector3(1.5f, 0.5f, 1.5f);

            Buildables.UsableBox(pile);
            pile.AddComponent<MeshRenderer>();
            pile.AddComponent<Sound>();
            pile.AddComponent<TinkeringBehaviour>();
            var terminal = pile.AddComponent<SnowPileTerminal>();
            Buildables.SeesUsables(terminal);
            Set(terminal, "m_State", TerminalState.NonActive);
            Set(terminal, "CreatureGenerationPercent", (ushort)50);
            Set(terminal, "PossibleItems", new List<PossibleItemEntry>
            {
                new PossibleItemEntry { ItemId = "Wood", SpawnCount = 2, Chance = 3 },
                new PossibleItemEntry { ItemId = "Iron", SpawnCount = 1, Chance = 1 },
            });
            var broken = new GameObject("SnowPileDestroyed");
            broken.transform.SetParent(pile.transform, false);
            broken.SetActive(false);
            Set(terminal, "SnowPileDestroyed", broken.transform);
            // Walking into the pile wakes what hides in it.
            var trigger = new GameObject("Trigger", typeof(SphereCollider), typeof(SnowPileTrigger));
            trigger.transform.SetParent(pile.transform, false);
            trigger.GetComponent<SphereCollider>().isTrigger = true;
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // The training terminal's window: the shelter's skill tree, as the shelter's window shows it.
        public static MovementableSimpleWindow TrainingWindow()
        {
            ObjectWindow window = Windows.Window<ObjectWindow>("TrainingTerminalWindow");
            var training = window.gameObject.AddComponent<BrandNewUI.TrainingTerminalWindow>();
            MenuScenes.Label(window.transform, "Title", "Building:Shelter");
            Set(training, "m_SkillBranchPrefab", CraftWindows.SkillBranch());
            return Windows.Finish(window);
        }
    }
}

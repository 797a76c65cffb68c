// The daily fetch quest (S14DailySurvivor): the hub's fetch shop, a building that takes an item of the category it
// asks for and throws a reward out of its rewards data (Data/FetchQuestRewards.xml), the hub's terminal that unlocks it
// once the hub is powered, and the shop's window (one slot, the send button). Their art is missing.
using System.Collections.Generic;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class FetchQuestObjects
    {
        // Where the shop stands on the hub tile (the hub's rooms are south-west of its centre).
        static readonly Vector3 ShopPlace = new Vector3(-16f, 0f, 0f);

        // The items that the shop asks for and that the world does not hold yet: the boots of its "Boots" category.
        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", Items.Item("Boots", ItemType.Boots, 1, new ItemTag[0]));
            foreach (NetIdentity prefab in WorldPrefabs.Group(storage, "Tiles"))
                if (prefab.name == "Start-2")
                    prefab.GetComponent<TileTemplate>().objects.Add(new ObjectTemplate { id = "Boots", localPosition = new Vector3(-12f, 0f, 4f), localEulerAngles = Vector3.zero });
        }

        // The hub's terminal that unlocks the shop (the main generator makes it usable): its event starts the quest.
        public static TerminalCustomQuestEvent Activator(TileTemplate hub, Vector3 at)
        {
            var activator = WorldObjects.AddTerminal<TerminalCustomQuestEvent>(hub, "ScottyActivator", at);
            Set(activator, "m_Event", "S14ScottyActivated");
            Buildables.SeesUsables(activator);
            Set(activator, "m_ScottyItemTaker", Shop(hub));
            return activator;
        }

        // The shop: a building (its own record in the hub tile) with its storage of one slot, the taker and the giver
        // that read the rewards data, and the usable that opens its window while the shop is active.
        static FetchQuestItemTaker Shop(TileTemplate hub)
        {
            var taker = WorldObjects.AddTerminal<FetchQuestItemTaker>(hub, "FetchQuestShop", ShopPlace);
            GameObject go = taker.gameObject;
            go.AddComponent<Inventory>();
            var building = go.AddComponent<Building>();
            Set(building, "id", "FetchQuestShop");
            Set(building, "m_WindowType", WindowType.FetchQuestItemTaker);
            Set(building, "m_InventorySize", 1);
            Set(building, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 100f }, { StatType.HealthMax, 100f } }));
            var level = new GameObject("Level1", typeof(Animator), typeof(MeshRenderer));
            level.transform.SetParent(go.transform, false);
            Set(building, "m_Levels", new[] { level.GetComponent<Animator>() });
            Set(building, "m_Images", new[] { BlankSprite() });
            var rewards = Resources.Load<TextAsset>("Data/FetchQuestRewards");
            var giver = go.AddComponent<FetchQuestItemGiver>();
            Set(giver, "m_RewardsXML", rewards);
            Set(giver, "m_TierModifiers", new[]
            {
                new FetchQuestItemGiver.TierModifier { Modifier = 0, Score = 70 },
                new FetchQuestItemGiver.TierModifier { Modifier = 1, Score = 30 },
            });
            Set(taker, "m_RewardsXML", rewards);
            Set(taker, "m_Giver", giver);
            // What OnValidate sets in the editor.
            var usable = go.AddComponent<ScottyBuildingUsable>();
            Set(usable, "m_Scotty", taker);
            Set(usable, "m_Building", building);
            return taker;
        }

        // The shop's window: what it asks for, the slot for the item, the send button.
        public static MovementableSimpleWindow Window() => CraftWindows.Storage<FetchQuestWindow>("FetchQuestWindow", "Building:FetchQuestShop", fetch =>
        {
            Set(fetch, "m_FirstDialogText", MenuScenes.Label(fetch.transform, "FirstDialogText", "", true));
            Set(fetch, "m_SendButton", MenuScenes.Button(fetch.transform, "SendButton", "BrandNewUI.OutlineSelectable", "Interface:Fetch:Send"));
            Set(fetch, "m_Hints", new[] { Obj("SendHint", fetch.transform).AddComponent<KeyHint>() });
        });
    }
}

// The hub's walk-in triggers (S12HomeSweetHome's tile "Hub-1"): the hub itself (Bunker, isHub: inside, the player's
// environment is the hub and a pet's hunger stops; outside again on leaving), the record of a player's first visit
// (HubVisitedTrigger: a player who has been there respawns at the hub) and, before the fetch shop, the one-time hints of
// the fetch quest, shown as popups and as subtitles to the players in its area while the hub's counter runs
// (FetchQuestBubblesTrigger). Their art is missing.
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        // The hub's rooms span the tile's middle (from 16 m west to 22 m north of its centre).
        static readonly Vector3 HubInside = new Vector3(0f, 0f, 4f), HubSize = new Vector3(40f, 4f, 44f);

        static void RegisterHubTriggers(PrefabStorage storage)
        {
            TileTemplate hub = WorldPrefabs.TileOf(storage, "Hub-1");
            var bunker = EndingObjects.AsTrigger(WorldObjects.AddTerminal<Bunker>(hub, "HubBunker", HubInside), HubSize);
            bunker.isHub = true;
            bunker.gridAnchor = bunker.transform;
            EndingObjects.AsTrigger(WorldObjects.AddTerminal<HubVisitedTrigger>(hub, "HubVisitedTrigger", HubInside), HubSize);

            // Before the fetch shop (16 m west of the centre), as the player comes to it.
            var bubbles = EndingObjects.AsTrigger(WorldObjects.AddTerminal<FetchQuestBubblesTrigger>(hub, "FetchQuestBubblesTrigger",
                new Vector3(-12f, 0f, 0f)), new Vector3(4f, 4f, 8f));
            var area = new GameObject("SubtitlesArea", typeof(BoxCollider), typeof(SubtitlesArea));
            area.transform.SetParent(bubbles.transform, false);
            area.GetComponent<BoxCollider>().isTrigger = true;
            area.GetComponent<BoxCollider>().size = new Vector3(16f, 4f, 16f);
            Set(bubbles, "m_SubtitlesArea", area.GetComponent<SubtitlesArea>());
            Set(bubbles, "m_MainGenerator", hub.GetComponentInChildren<Hub.HubMainGeneratorTerminal>());
            Set(bubbles, "m_TerminalNameKey", "Building:FetchQuestShop");
            Set(bubbles, "m_Subtitles", new[] { "Dialog:FetchQuest:Bubble1", "Dialog:FetchQuest:Bubble2", "Dialog:FetchQuest:Bubble3" });
            foreach (Component c in new Component[] { bunker, bubbles })
                FillTree(c.gameObject);
            FillTree(hub.GetComponentInChildren<HubVisitedTrigger>().gameObject);
        }
    }
}

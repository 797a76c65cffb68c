// The side quests' part of the world: their tiles ("SideQuest-n" and the other regions that generation places) with
// the terminals, levers, gates, notes and recorders that their quests' steps wait for; and the player's selector,
// which finds the usable things in reach on their layers. Their art is missing.
using System.Linq;
using BrandNewUI;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class SideQuestObjects
    {
        // The selector under the player's UI root looks for usables on the layers that the world's usables are on.
        public static void Build(PlayerUIRoot uiRoot)
        {
            Selector selector = uiRoot.GetComponentsInChildren<Selector>(true).FirstOrDefault();
            if (selector == null)
                return;
            LayerMask usables = LayerMask.GetMask("Usable", "QuestUsable", "Building");
            Set(selector, "m_UsableOverlapMask", usables);
            Set(selector, "m_RaycastMask", usables);
        }
    }
}

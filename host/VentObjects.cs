// The dark matter lab's vent (S8DarkMatter, SideQuest-8): with the key card KeyCardDM (Gabriel's, in the hologram
// bunker) it resets the lab: the main door opens, the dark matter goes off, the spawner's enemies go, the timer and the
// lights start over. Its art is missing.
using System.Linq;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterVent(PrefabStorage storage)
        {
            TileTemplate tile = WorldPrefabs.TileOf(storage, "SideQuest-8");
            var vent = Place(tile, WorldObjects.AddTerminal<Q8VentTerminal>(tile, "Q8VentTerminal", new Vector3(-6f, 0f, -4f)));
            Set(vent, "m_MainDoorTerminal", tile.GetComponentInChildren<Q8MainDoorTerminal>());
            foreach (string side in new[] { "Center", "Right", "Left" })
                Set(vent, "m_" + side + "DarkMatter", tile.GetComponentsInChildren<DarkMatter>().Single(d => d.name == side + "DarkMatter"));
            Set(vent, "m_EnemySpawner", tile.GetComponentInChildren<EnemySpawner>());
            Set(vent, "m_LightController", tile.GetComponentInChildren<SideQuest8.LightController>());
            Set(vent, "m_TimerDM", tile.GetComponentInChildren<SideQuest8.TimerDM>());
            FillTree(vent.gameObject);
        }
    }
}

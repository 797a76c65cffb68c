// The ropeway from the military town to the Twilight zone (TwilightZone): broken until its generator is repaired with
// the three spare parts that lie beside it; then it carries whoever uses it to the Twilight zone's town. Its art is
// missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterRopeway(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", EndingObjects.QuestItem("RopewayDetail"));
            TileTemplate town = WorldPrefabs.TileOf(storage, "MilitaryTown");
            var ropeway = WorldObjects.AddTerminal<KennicottRopeway>(town, "KennicottRopeway", new Vector3(10f, 0f, 10f));
            Set(ropeway, "m_InitialState", RopewayState.Broken);
            Set(ropeway, "m_DestinationTileId", "TwilightZone-1");
            Set(ropeway, "m_TeleportOffset", new Vector3(0f, 0f, -10f));
            Set(ropeway, "m_RepairRequiredPopup", "Dialog:M3Ropeway:RepairRequired");
            Set(ropeway, "m_HintText", "Terminal:KennicottRopeway");
            Set(ropeway, "m_TeleportSound", "Teleport");
            var generator = WorldObjects.AddTerminal<RopewayBrokenElement>(town, "RopewayGenerator", new Vector3(14f, 0f, 10f));
            Set(generator, "m_DetailItemId", "RopewayDetail");
            for (int left = 1; left <= 3; left++)
                Set(generator, "m_DetailRequiredPopup" + left + "Left", "Dialog:M3Ropeway:Details" + left + "Left");
            Set(generator, "m_SuccessfulRepairPopup", "Dialog:M3Ropeway:Repaired");
            Set(generator, "m_HintText", "Terminal:RopewayGenerator");
            Set(ropeway, "m_BrokenElements", new List<RopewayBrokenElement> { generator });
            for (int i = 0; i < 3; i++)
                Lying(town, "RopewayDetail", new Vector3(10f + 2f * i, 0f, 14f));
            FillTree(ropeway.gameObject);
            FillTree(generator.gameObject);
        }
    }
}

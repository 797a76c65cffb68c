// Kennicott's part of the vapor area (the "Vapor-10" tile, where the laboratory's exit leads): the lever puzzle, whose
// three levers lowered in the order 2, 3, 1 move the altar (the thought Mind:Kennicott:AltarMoved to the players
// beside it; a wrong order raises them again), the Kennicott key card that lies beside the altar, and the main
// gate, whose terminal opens it for a player who holds that card. Their art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterKennicott(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", EndingObjects.QuestItem("KennicottKeyCard"));
            TileTemplate vapor = WorldPrefabs.TileOf(storage, "Vapor-10");
            var altar = WorldObjects.AddTerminal<AltarTerminal>(vapor, "AltarTerminal", new Vector3(0f, 0f, 12f));
            altar.gameObject.AddComponent<Animator>();
            Set(altar, "m_Particles", Obj("AltarParticles", altar.transform).AddComponent<ParticleSystem>());
            var mind = Obj("MindTrigger", altar.transform).AddComponent<BoxCollider>();
            mind.isTrigger = true;
            mind.size = new Vector3(16f, 6f, 16f);
            Set(altar, "m_MindTrigger", mind);
            var controller = WorldObjects.AddTerminal<LeversPuzzleController>(vapor, "LeversPuzzleController", new Vector3(0f, 2f, 14f));
            controller.gameObject.layer = LayerMask.NameToLayer("Default");
            Set(controller, "m_Altar", altar);
            var levers = new List<LeverTerminal>();
            foreach (LeverIndex index in new[] { LeverIndex.First, LeverIndex.Second, LeverIndex.Third })
            {
                var lever = WorldObjects.AddTerminal<LeverTerminal>(vapor, "LeverTerminal" + (int)index, new Vector3(-9f + 3f * (int)index, 0f, 6f));
                lever.gameObject.AddComponent<Animator>();
                Set(lever, "m_Index", index);
                Set(lever, "m_Controller", controller);
                levers.Add(lever);
                FillTree(lever.gameObject);
            }
            Set(controller, "m_Levers", levers);
            Lying(vapor, "KennicottKeyCard", new Vector3(3f, 0f, 12f));
            var gate = WorldObjects.AddTerminal<NewDoor>(vapor, "VaporMainGate", new Vector3(8f, 0f, 0f));
            gate.gameObject.AddComponent<Animator>();
            var terminal = WorldObjects.AddTerminal<VaporMainGateTerminal>(vapor, "VaporMainGateTerminal", new Vector3(8f, 0f, -3f));
            Set(terminal, "m_Gate", gate);
            foreach (Component part in new Component[] { altar, controller, gate, terminal })
                FillTree(part.gameObject);
        }
    }
}

using System.Linq;
using Host;
using NetObjects;
using UnityEngine;
using Xunit;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Kennicott's lever puzzle and the vapor area's main gate: levers lowered in a wrong order rise again, in the order
    // 2, 3, 1 they move the altar (its thought shows); the main gate's terminal opens the gate only for a player who
    // holds the Kennicott key card that lies beside the altar.
    public class KennicottTests
    {
        [Fact]
        public void TheLeversMoveTheAltarAndTheKeyCardOpensTheMainGate()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                MenuTests.Do("dclick SkipButton");
                var altar = SideQuestTests.Reach<AltarTerminal>(player, "Vapor-10");
                LeverTerminal Lever(int i) => Object.FindObjectsOfType<LeverTerminal>().Single(l => l.name == "LeverTerminal" + i);

                Use(player, Lever(1));
                Assert.True(Lever(1).State.IsEqual(Lever(1).LoweredState));
                Use(player, Lever(2));
                Use(player, Lever(3));
                Until(() => Lever(1).State.IsEqual(Lever(1).RaisedState) && Lever(3).State.IsEqual(Lever(3).RaisedState));
                Assert.True(altar.State.IsEqual(altar.ClosedState));

                foreach (int i in new[] { 2, 3, 1 })
                    Use(player, Lever(i));
                Until(() => MenuTests.Screen().Contains("The altar has moved."));
                Assert.True(altar.State.IsEqual(altar.OpenedState));

                var gate = Object.FindObjectOfType<VaporMainGateTerminal>();
                Use(player, gate);
                Until(() => MenuTests.Screen().Contains("Kennicott key card"));
                Assert.True(gate.State.IsEqual(gate.ClosedState));
                Use(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "KennicottKeyCard"));
                Until(() => player.Locator.QuestSystem.CheckQuestItem("KennicottKeyCard"));
                Use(player, gate);
                var door = Object.FindObjectOfType<NewDoor>();
                Until(() => door.State.IsEqual(door.OpenedState));
            }
        }

        static void Use(Player player, Component usable)
        {
            SideQuestTests2.UseAt(player, usable);
            Program.Frames(30);
        }
    }
}

using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The hub's remaining terminals and the Twilight zone's Hydra terminal as a player meets them: the gate's generators
    // take two uses and arm the gate's terminal, the station's door terminal opens its door at one use, the music
    // player's next button moves the track and a use plays it; the hub key that lies on the hub opens the key door; the
    // Hydra terminal runs its generators and wakes the sentinel's trigger, which a use sends away.
    public class HubTests
    {
        [Fact]
        public void HubTerminalsAndHydraDoTheirWork()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");

                // Walked to, the hub loads without an error: its shaking floor has the camera's shake at its first update.
                Assert.DoesNotContain("Exception", Errors(() =>
                {
                    Program.Command("hold D");
                    Until(() => Object.FindObjectOfType<Hub.HubCamShake>() != null);
                    Program.Frames(30);
                    Program.Command("release D");
                }));
                var generators = Reach<Hub.HubGateGeneratorsTerminal>(player, "Hub-1");
                Do("key Space");
                Assert.Equal(TerminalState.NonActive, generators.State);
                Program.Frames(60 * 2 + 10);
                Do("key Space");
                Program.Frames(10);
                Assert.Equal(TerminalState.Active, generators.State);
                Assert.Equal(TerminalState.Active, Object.FindObjectOfType<Hub.HubGateTerminal>().State);

                Use<Hub.StationDoorTerminal>(player, "Hub-1", TerminalState.Active);
                Until(() => Object.FindObjectsOfType<Door>().Single(d => d.name == "StationDoor").IsOpened);

                var music = Object.FindObjectOfType<Hub.HubMusicPlay>();
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<Hub.HubMusicNext>());
                Program.Frames(10);
                Assert.Equal(11, music.Data.Current);
                // The player's own use starts the music on the host too.
                SideQuestTests2.UseAt(player, music);
                Program.Frames(10);
                Assert.True(music.GetComponent<AudioSource>().isPlaying);

                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "HUBKey1"));
                Assert.True(player.Locator.QuestSystem.CheckQuestItem("HUBKey1"));
                SideQuestTests2.UseAt(player, Object.FindObjectOfType<TerminalDoorKey>());
                Until(() => Object.FindObjectsOfType<Door>().Single(d => d.name == "HubKeyDoor").IsOpened);
                Assert.Contains("DOOR OPENED", Screen());
                Assert.False(player.Locator.QuestSystem.CheckQuestItem("HUBKey1"));

                var hydra = Reach<TwilightZone.Hydra3Terminal>(player, "TwilightZone-1");
                Do("key Space");
                Program.Frames(10);
                Assert.Equal(TerminalState.NonActive, hydra.State);
                var sentinel = Object.FindObjectOfType<SentinelTrigger>();
                SideQuestTests2.UseAt(player, sentinel);
                Assert.False(sentinel.gameObject.activeSelf);
                Assert.Equal(2, Object.FindObjectsOfType<ElectroGeneratorTerminal>().Count(g => g.State == TerminalState.Active));
            }
        }
    }
}

using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The hub's walk-in triggers: inside the hub the player's environment is the hub and its first visit is recorded
    // (a respawn then brings the player back there); once the hub is powered, the place before the fetch shop shows the
    // fetch quest's hints as popups and subtitles; outside the environment is outside again, and a player who dies
    // there respawns at the hub.
    public class HubTriggerTests
    {
        [Fact]
        public void TheHubRecordsTheVisitSetsTheEnvironmentAndShowsTheFetchHints()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                player.ToggleGodeMode();
                FetchQuestTests.Travel(player, "Hub-1");
                Until(() => player.Environment == PlayerEnv.Hub);
                Assert.Equal(PlayerEnv.Hub, player.Environment);
                Until(() => player.Locator.DayNightControl.HubCounter.IsHubVisitedBy(player.UID));
                Assert.True(player.Locator.DayNightControl.HubCounter.IsHubVisitedBy(player.UID));

                EndingTests.StandBy(player, Object.FindObjectOfType<Hub.HubPowerSuplyTerminal>());
                Do("key Space");
                EndingTests.StandBy(player, Object.FindObjectOfType<Hub.HubMainGeneratorTerminal>());
                Do("key Space");
                Do("dclick ActivateButton");
                Until(() => Object.FindObjectOfType<HubDayCounter>().Active);
                Do("key Escape");
                player.transform.position = Object.FindObjectOfType<FetchQuestBubblesTrigger>().transform.position.WithY(0f);
                Until(() => Screen().Contains("THE SHOP BY THE HUB'S WEST WALL TRADES."));
                // The next hint, as a popup and as the shop's subtitles.
                Until(() => Screen().Contains("Fetch shop:</color>   Each day it asks for one thing"));
                Assert.Contains("EACH DAY IT ASKS FOR ONE THING: BRING IT WHAT IT ASKS FOR.", Screen());

                FetchQuestTests.Travel(player, "Start-2");
                Until(() => player.Environment == PlayerEnv.Outside);
                Assert.Equal(PlayerEnv.Outside, player.Environment);

                // Starved to death away from the hub, the player who has been there respawns there.
                player.ToggleGodeMode();
                player.satiety.value = 0.5f;
                player.Health.value = 3f;
                Until(() => Shown("RespawnButton"));
                Do("dclick RespawnButton");
                Until(() => !player.Dead && !Shown("RespawnButton"));
                Program.Frames(120);
                Vector3 hub = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("Hub-1"));
                Assert.True((player.transform.position - hub).magnitude < 25f, player.transform.position.ToString());
                Assert.Equal(PlayerEnv.Hub, player.Environment);
            }
        }
    }
}

using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The dark matter lab's timer, the camp's notebook and tape recorder, the hub's gate and the Twilight zone's town as
    // a player meets them: each first terminal, used (Space), shows what it says and moves its quest in the journal;
    // beyond the bridge gates the sentinel's cut scene ends the main quest; the anomaly stands in the world.
    public class SideQuest3Tests
    {
        [Fact]
        public void TimerNotebookTapeGatesAndLauraChat()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");

                // The lab: its main door's terminal opens it; the floppy disk in the hall, picked up, starts the central
                // terminal, whose timer counts down in the subtitles of the players near it; at its end the quest is done.
                Reach<Q8MainDoorTerminal>(player, "SideQuest-8");
                Do("key Space");
                // The lab's lamp goes out as the lab opens, and flashes red once the timer runs.
                var lamp = Object.FindObjectOfType<SideQuest8.LightObject>();
                Program.Frames(30);
                Assert.False(lamp.Light.enabled);
                ItemModel disk = Object.FindObjectsOfType<ItemModel>().Where(i => i.id == "Floppydisk")
                    .OrderBy(i => (i.transform.position - player.transform.position).sqrMagnitude).First();
                player.transform.position = disk.transform.position + new Vector3(0f, 0f, -1f);
                Program.Frames(10);
                Do("key Space");
                Reach<Q8CentralTerminal>(player, "SideQuest-8");
                Do("key Space");
                Program.Frames(90);
                Assert.Contains("Time left:", Screen());
                Assert.Equal(Color.red, lamp.Light.color);
                Program.Frames(60 * 10);
                Assert.True(player.Locator.QuestSystem.IsQuestCompleted("S8DarkMatter"));

                // The camp's notebook opens its note and tells its quest.
                Reach<SideQuest9.TerminalNotebook>(player, "SideQuest-9");
                Do("key Space");
                string note = Screen();
                Assert.Contains("NOTEBOOK", note);
                Assert.Contains("I leave the tape for whoever comes", note);
                Assert.True(player.Locator.QuestSystem.IsQuestCompleted("S910YOW"));
                Do("key Escape");

                // The tape recorder beside it plays its record as subtitles.
                Reach<NetObjects.TapeRecorderTerminal>(player, "SideQuest-9");
                Do("key Space");
                Assert.Contains("I went north to the lab", Screen());

                // The hub's gate terminal opens the gate: one of the two steps of its quest.
                Reach<Hub.HubGateTerminal>(player, "Hub-1");
                Do("key Space");
                Assert.True(player.Locator.QuestSystem.IsTaskCompleted("S12HomeSweetHome", "S12OpenTheGate"));

                // The Twilight zone's town: its PC gives the key card that opens the gates; its screen runs Laura's chat,
                // whose answer, clicked, brings her reply.
                Reach<TwilightZone.MilitaryTownPC>(player, "TwilightZone-1");
                Do("key Space");
                Assert.True(player.Locator.QuestSystem.CheckQuestItem("KeyCardVapor3B"));
                Reach<TwilightZone.MilitaryTownGates>(player, "TwilightZone-1");
                Do("key Space");
                Assert.Equal("Open", Object.FindObjectOfType<TwilightZone.MilitaryTownGates>().State.Id);
                Program.Frames(60 * 3);
                Assert.Contains("Who are you? You are not on the staff list.", Screen());
                Do("click LauraChatAnswer#1");
                Program.Frames(120);
                string chat = Screen();
                Assert.True(chat.Contains("I have not spoken to anyone") || chat.Contains("I am the one who keeps this place running"), chat);

                // The main quest's steps up to the Hydra station, told; then the bridge gates' terminal opens them.
                QuestSystem quests = player.Locator.QuestSystem;
                foreach (QuestEvent done in new QuestEvent[] { new QuestEvent.Custom("RadioStationIsActivated"), new QuestEvent.Custom("PickUpGeneratorMainQuest"), new QuestEvent.Use("UseMainQuestGenerator"),
                    new QuestEvent.Custom("HydraRadioStationIsActivated") })
                    quests.NotifyEvent(done);
                Use<MainQuest.TerminalGate>(player, "MainQuest-8", TerminalState.Error);

                // Beyond the bridge gates the player walks into the sentinel's cut scene: its double's last words show as
                // subtitles; the sentinel breaks the bridge and leaves, and the bridge waits to be rebuilt.
                Vector3 bridge = TileTemplate.GetPosition(player.Locator.World.GetIndexByTileId("MainQuest-8"));
                player.transform.position = bridge;
                Until(() => Object.FindObjectOfType<CutSceneTrigger>() != null);
                Program.Frames(30);
                player.transform.position = bridge + new Vector3(0f, 0f, -14f);
                Program.Frames(60);
                Assert.Contains("It has to end here.", Screen());
                // Its shot: the gun's flash.
                Assert.Contains(Object.FindObjectsOfType<OldTerminal.PlayerClone>(), c => c.gunParticle.isPlaying);
                Program.Frames(60 * 8);
                Assert.Equal(TerminalState.NonActive, Object.FindObjectOfType<CutScene>().State);
                Assert.Equal("ReadyToBuild", Object.FindObjectOfType<BridgeBuilder>().State.Id);
                Assert.False(quests.IsQuestCompleted("IRIS816Flight"));

                Do("key N");
                string journal = Screen();
                Assert.Contains("[QuestLine(Clone)] Dark matter", journal);
                Assert.Contains("[QuestLine(Clone)] The lost friend", journal);
                Assert.Contains("[QuestLine(Clone)] Home sweet home", journal);
                Do("key Escape");

                // After the music the first part ends, the sentinel gone: the main quest is done.
                Program.Frames(60 * 30);
                Assert.True(quests.IsQuestCompleted("IRIS816Flight"));
                // The anomaly, a region that world generation places, holds its bridge's trigger.
                Assert.NotNull(Reach<Anomaly.ABridgeTrigger>(player, "Anomaly-1").bridgeAnim);
            }
        }
    }
}

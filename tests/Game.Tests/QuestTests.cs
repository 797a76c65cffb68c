using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The quests as a user meets them: the skip-tutorial window, NewTutorial's tips following the "Tutorial" quest of
    // LocalQuests.xml, the tracked quest on the HUD, the journal (N) listing the quests with their steps.
    public class QuestTests
    {
        [Fact]
        public void PlayTracksTheTutorialWhoseTipsFollowItsStepsAndTheJournalListsIt()
        {
            using (new TempHome())
            {
                Player player = NewGame();
                Assert.Contains("[PlayButton] Play", Screen());

                Shows("dclick PlayButton", "WALK WITH", "LOOK AROUND");
                Assert.Equal("Tutorial", player.QuestSystem.TrackedQuestID);
                // The camera turns (Q): the quest moves on to eating and its tip shows.
                Shows("key Q", "FROM YOUR INVENTORY", "EAT THE ENERGY BAR");
                Shows("key N", "[QuestLine(Clone)] Tutorial", "[QuestLine(Clone)] Flight IRIS 816", "Look around",
                    "[TrackQuestButton] Untrack");
            }
        }

        // Skip tracks the main quest; the radio station's terminal, a tile east of the start, used with Space, raises
        // its quest event and gives its key card; its message shows as a popup and subtitles, the thought of its room
        // as a bubble.
        [Fact]
        public void SkipTracksTheMainQuestWhoseRadioStationGivesTheKeyCardAndAThought()
        {
            using (new TempHome())
            {
                Player player = NewGame();
                Do("dclick SkipButton");
                Assert.Equal("IRIS816Flight", player.QuestSystem.TrackedQuestID);
                Assert.Contains("ACTIVATE THE RADIO STATION", Screen());

                // From the start place (619, 622) to beside the terminal (675, 629).
                Do("hold D");
                Program.Frames(665);
                Do("release D");
                Do("hold W");
                Program.Frames(48);
                Do("release W");
                // Its message shows over it and, to the player in its room, as subtitles under its name.
                Shows("key Space", "A key card for the Hydra radio station.", "BRING A GENERATOR TO A RADIO STATION",
                    "THE KEY CARD OF THE HYDRA STATION IS IN THE TERMINAL.", "Harrington radio station:</color>   The key card");
                Shows("key N", "(Done)\nActivate the radio station", "(ToDo)\nBring a generator to a radio station");
                Shows("dclick QuestItemsButton", "[QuestItemSlot0] (KeyCardVapor3C)");
                Assert.True(player.QuestSystem.IsTaskCompleted("IRIS816Flight", "ActivateTheRadioStation"));
            }
        }

        // The used lines travel and are saved as hashes of their ids, which must not change between processes.
        [Fact]
        public void UsedThoughtsAreSavedUnderTheSameHashInEveryProcess()
        {
            var data = new MindSystemData();
            data.Load("{\"think\":[{\"id\":\"AfterCrash\",\"text\":\"Mind:AfterCrash\"}],\"speech\":[]}");
            data.Thinks["AfterCrash"].used = true;
            var writer = new Transport.NetworkWriter();
            data.Serialize(writer);
            var reader = new Transport.NetworkReader(writer.ToArray());
            Assert.Equal(1u, reader.ReadPackedUInt32());
            Assert.Equal(-1268420068, reader.ReadInt32());
        }

        static void Shows(string command, params string[] texts)
        {
            Do(command);
            string screen = Screen();
            foreach (string text in texts)
                Assert.Contains(text, screen);
        }

        // A new game up to the player on the start tile with its UI, and the skip-tutorial window open.
        internal static Player NewGame()
        {
            Player player = EnterWorld(() => Object.FindObjectOfType<BrandNewUI.SkipTutorialWindow>() != null);
            Program.Frames(120);
            return player;
        }
    }
}

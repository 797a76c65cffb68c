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

                Do("dclick PlayButton");
                Assert.Equal("Tutorial", player.QuestSystem.TrackedQuestID);
                string screen = Screen();
                Assert.Contains("WALK WITH", screen);
                Assert.Contains("LOOK AROUND", screen);

                // The camera turns (Q): the quest moves on to eating and its tip shows.
                Do("key Q");
                screen = Screen();
                Assert.Contains("FROM YOUR INVENTORY", screen);
                Assert.Contains("EAT THE ENERGY BAR", screen);

                Do("key N");
                screen = Screen();
                Assert.Contains("[QuestLine(Clone)] Tutorial", screen);
                Assert.Contains("[QuestLine(Clone)] Flight IRIS 816", screen);
                Assert.Contains("Look around", screen);
                Assert.Contains("[TrackQuestButton] Untrack", screen);
            }
        }

        // A new game up to the player on the start tile with its UI, and the skip-tutorial window open.
        internal static Player NewGame()
        {
            HostNewGame();
            Do("dclick Anna");
            Until(() => Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            Until(() => Object.FindObjectOfType<BrandNewUI.SkipTutorialWindow>() != null);
            Program.Frames(120);
            return Player.Players.Single();
        }
    }
}

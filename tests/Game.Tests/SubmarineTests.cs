using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;
using static Game.Tests.SideQuestTests;

namespace Game.Tests
{
    // The submarine (S17Submarine) as a player meets it: the captain's note, the generator fed the generator that lies on
    // the tile, the periscope turned in its window onto the target, and the torpedo tube, with the submarine's key, that
    // fires at the blockade before the cave; the journal shows each step done.
    public class SubmarineTests
    {
        [Fact]
        public void TheTorpedoClearsTheBlockage()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                Do("dclick SkipButton");
                QuestSystem quests = player.Locator.QuestSystem;

                Reach<Q17CaptainNote>(player, "SideQuest-17");
                Do("key Space");
                Assert.Contains("THE CAVE IS BLOCKED", Screen().ToUpper());
                // Closed, the note leaves the player's thought (a thought once: WindowsRoot closes every window as it
                // starts, so it may have shown already, and gone, before the note was read).
                Do("key Escape");
                Assert.True(player.MindSystem.Data.Thinks["Mind:Submarine:CaptainNote"].used);

                // The periscope has no power yet; the generator takes the generator lying on the tile.
                Reach<Q17Periscope>(player, "SideQuest-17");
                Do("key Space");
                Assert.Contains("Power unavailable", Screen());
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Where(i => i.id == "GeneratorMainQuest")
                    .OrderBy(i => (i.transform.position - player.transform.position).sqrMagnitude).First(), 1f);
                SideQuestTests2.UseAt(player, Object.FindObjectsOfType<ItemModel>().Single(i => i.id == "SubmarineKey"), 1f);
                Reach<Q17PowerGenerator>(player, "SideQuest-17");
                Do("key Space");

                // The periscope's window: D turns it until the target is locked, and the window closes.
                Q17Periscope periscope = Reach<Q17Periscope>(player, "SideQuest-17");
                Do("key Space");
                Do("hold D");
                Until(() => periscope.IsTargetLocked);
                Program.Frames(10);
                Do("release D");
                Program.Frames(120);

                SideQuestTests2.UseAt(player, Object.FindObjectOfType<Q17TorpedoTerminal>());
                Program.Frames(60);
                Assert.Null(Object.FindObjectOfType<Q17CaveBlockade>());
                Assert.Contains("The torpedo hit the blockage!", Screen());
                Assert.True(quests.IsQuestCompleted("S17Submarine"));

                Do("key N");
                Do("click QuestLine(Clone)#2");
                string journal = Screen();
                Assert.Contains("Launch the torpedo", journal);
                Assert.DoesNotContain("(ToDo)", journal);
            }
        }
    }
}

using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // Laura's voice in her bunker: after the entry's trigger has raised her emergency, the bunker's loudspeakers show
    // her lines as popups; a room's walk-in trigger makes her speak its lines once.
    public class LauraVoiceTests
    {
        [Fact]
        public void TheLoudspeakersSpeakHerLinesAfterTheEmergencyAndTheRoomsTriggersGiveThem()
        {
            using (new TempHome())
            {
                Player player = QuestTests.NewGame();
                MenuTests.Do("dclick SkipButton");
                SideQuestTests.Reach<SideQuest4.LauraSpeaker>(player, "SideQuest-4");
                Assert.All(Object.FindObjectsOfType<SideQuest4.LauraSpeaker>(), s => Assert.False(s.Data.ShouldReact));

                var entry = Object.FindObjectOfType<SideQuest4.LauraTrigger>();
                player.transform.position = new Vector3(entry.transform.position.x, 0f, entry.transform.position.z);
                Until(() => MenuTests.Screen().Contains("DIALOG:S4LAURA:LAURAMESSAGE9"));
                Assert.All(Object.FindObjectsOfType<SideQuest4.LauraSpeaker>(), s => Assert.True(s.Data.ShouldReact));

                var room = Object.FindObjectsOfType<SideQuest4.LauraSayTrigger>().First();
                player.transform.position = new Vector3(room.transform.position.x, 0f, room.transform.position.z);
                Until(() => MenuTests.Screen().Contains("DIALOG:S4LAURA:LAURAMESSAGE18"));
                Assert.Single(Object.FindObjectsOfType<SideQuest4.LauraSayTrigger>());
            }
        }
    }
}

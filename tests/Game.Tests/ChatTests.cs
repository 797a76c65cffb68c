using Host;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The chat in the world, driven through the start's input: Return opens the ChatWindow, the typed message goes
    // through the ChatController to the server and comes back to the window as a line with the sender's name.
    public class ChatTests
    {
        [Fact]
        public void ReturnOpensTheChatAndATypedMessageIsShownWithItsSender()
        {
            using (new TempHome())
            {
                HostNewGame();
                Do("dclick Anna");
                Until(() => UnityEngine.Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
                Do("dclick AcceptButton");
                // The first thing a new game asks (once the player's UI is up) is whether to play the tutorial.
                Until(() => Shown("PlayButton"));
                Do("dclick PlayButton");
                Do("key Return");
                Assert.Contains("[ChatInput] \"\"", Screen());
                Do("type hello world");
                Do("key Return");
                Until(() => Screen().Contains("hello world"));
                // The sender's name, marked as the player's own (in the language chosen).
                Assert.Matches(@"Player \(.+\)\nhello world", Screen().Replace("\r", ""));
            }
        }
    }
}

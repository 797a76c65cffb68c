using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // A new game from the menu, driven through the start's input as a user would: CreateGame's offline path, NetManager
    // hosting over the loopback, the handshake, world generation, the character picker, PlayerSelector and
    // ServerDirector creating the player, and the autosave at the end of the first day.
    public class NewGameTests
    {
        // The first day lasts DayNightControl's 120 s; its end saves the game.
        internal const int FramesPerDay = 120 * 60;

        [Fact]
        public void NewGameSpawnsThePlayerWithItsItemAndSavesAtTheEndOfTheDay()
        {
            using (var home = new TempHome())
                Drive(home.SaveFolder);
        }

        // Starts the game and hosts a new game named Island from the menu, up to the character picker.
        internal static void HostNewGame()
        {
            Program.Start();
            Do("dclick StartButton");
            Do("dclick NewGameButton");
            Do("dclick ServerNameInput");
            Do("type Island");
            Do("dclick StartGameButton");
            // The server and the client talk over the loopback, in real time: frames run until the answer is in.
            Until(() => UnityEngine.Object.FindObjectOfType<BrandNewUI.PlayerSelectorUI>() != null);
            Program.Frames(Program.SettleFrames);
        }

        // Hosts a new game and picks Anna, up to the world generated and her player spawned, then until the condition
        // holds, if given. With skipTutorial, then takes the skip-tutorial choice once it is shown (SkipTutorialWindow
        // ignores it before the world is generated); with settle, runs the frames that follow a command at the end.
        internal static Player EnterWorld(Func<bool> until = null, bool skipTutorial = false, bool settle = false)
        {
            HostNewGame();
            Do("dclick Anna");
            Until(() => UnityEngine.Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            World world = UnityEngine.Object.FindObjectOfType<World>();
            Until(() => world.Generated && Player.Players.Count > 0 && Player.Players[0].isActiveAndEnabled);
            if (until != null)
                Until(until);
            if (skipTutorial)
            {
                Until(() => world.Generated && Shown("SkipButton"));
                Assert.Contains("[SkipButton]", Screen());
                Do("dclick SkipButton");
            }
            if (settle)
                Program.Frames(Program.SettleFrames);
            return Player.Players.Single();
        }

        static void Drive(string saveFolder)
        {
            HostNewGame();
            Assert.Contains("[Anna]", Screen());

            Do("dclick Anna");
            Until(() => UnityEngine.Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            World world = UnityEngine.Object.FindObjectOfType<World>();
            Until(() => world.Generated && Player.Players.Count > 0 && Player.Players[0].isActiveAndEnabled);

            Assert.Equal("Start-2", world.GetTileId(world.WorldData.firstWorldCenter));
            Player player = Player.Players.Single();
            Assert.Equal(PlayerCharacter.Anna, player.Character);
            // The first client starts on the start tile (12, 12), centred at (625, 0, 625), at the second start offset
            // (3, 0, -6) turned to the second start direction (right).
            Assert.Equal(new Vector3(619f, 0f, 622f), player.transform.position);
            Assert.Equal(1, player.Inventory.GetTotalItemCount("EnergyBar"));
            Assert.Empty(Directory.GetFiles(saveFolder));

            Program.Frames(FramesPerDay);
            Assert.Single(Directory.GetFiles(saveFolder, "*.save"));
            // The first day survived unlocks its achievement through Steam's user stats.
            Assert.True(Steamworks.SteamUserStats.GetAchievement("ACH_DAYS_1", out bool unlocked) && unlocked);
        }

        // Runs frames until the condition holds, for the seconds of the game's time at most (a minute unless given): a
        // wait counts the game's frames, so a slow machine runs the same frames, later.
        internal static void Until(Func<bool> condition, double seconds = 60)
        {
            for (int frame = 0; frame < seconds / Program.FrameTime && !condition(); frame++)
            {
                Program.Frames(1);
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}

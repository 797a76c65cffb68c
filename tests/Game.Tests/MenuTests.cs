using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The main menu as the start brings it up, driven through its input as a user would: the game's own menu classes
    // (MainMenuUI, MainScreen, StartGameMenu, CreateGame, OptionsMainMenu, LocalizationSystem) do the work.
    public class MenuTests
    {
        internal static string Screen() => Printed(Program.Show);

        // What `look` prints: the player's line, then a line per object ("name at (x, y, z) health h"); with settle,
        // the frames that follow a command run before it is read.
        internal static string Look(bool settle = false) => Printed(() =>
        {
            Program.Command("look");
            if (settle)
                Program.Frames(Program.SettleFrames);
        });

        // What the game logs as errors (standard error) while it runs.
        internal static string Errors(Action run) => Printed(run, errors: true);

        static string Printed(Action print, bool errors = false)
        {
            TextWriter old = errors ? Console.Error : Console.Out;
            Action<TextWriter> set = errors ? Console.SetError : Console.SetOut;
            var screen = new StringWriter();
            set(screen);
            try
            {
                print();
            }
            finally
            {
                set(old);
            }
            return screen.ToString();
        }

        internal static void Do(string command)
        {
            Program.Command(command);
            Program.Frames(Program.SettleFrames);
        }

        internal static bool Shown(string name) =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name == name && t.gameObject.activeInHierarchy);

        [Fact]
        public void MenuGoesToNewGameAndOptionsChangesLanguageAndQuits()
        {
            using (new TempHome())
                Drive();
        }

        // The right stick, held down, scrolls the shown list: of each of the server browser's tabs in turn (then the
        // first again), and of the saves.
        [Fact]
        public void RightStickScrollsTheShownListOfServersOrSaves()
        {
            using (new TempHome())
            {
                Program.Start();
                var controller = UnityEngine.Object.FindObjectOfType<BrandNewUI.MappingController>();
                void StickScrolls(string list)
                {
                    var scroll = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.ScrollRect>().Single(s => s.name == list && s.gameObject.activeInHierarchy);
                    float before = scroll.verticalNormalizedPosition;
                    controller.GetMappingsOnAction(BrandNewUI.InputAction.RightStickDown).First().Action(BrandNewUI.InputKeyActionType.Hold);
                    Assert.True(scroll.verticalNormalizedPosition < before, list);
                }

                Do("dclick StartButton");
                Do("dclick MultiplayerButton");
                foreach (string tab in new[] { "FindServer", "RecentServers", "FriendsServers", "FindServer" })
                {
                    Do("dclick " + tab + "TabButton");
                    StickScrolls("ServerList");
                }
                Do("key Escape");
                Do("dclick LoadButton");
                StickScrolls("SaveList");
            }
        }

        static void Drive()
        {
            Program.Start();
            Assert.Contains("[StartButton] Start game", Screen());

            Do("dclick StartButton");
            Assert.True(Shown("StartGameMenu"));
            Assert.False(Shown("MainScreen"));
            Do("dclick NewGameButton");
            Assert.True(Shown("CreateGame"));
            string createGame = Screen();
            Assert.Contains("New game", createGame);
            Assert.Contains("[ServerNameInput] \"", createGame);

            // Back twice (Escape) returns to the main screen through the menu's stack of screens.
            Do("key Escape");
            Do("key Escape");
            Assert.True(Shown("MainScreen"));

            Do("dclick OptionsButton");
            Assert.True(Shown("Options"));
            Assert.Contains("[GameTabButton] Game", Screen());
            Do("key Escape");
            Assert.True(Shown("MainScreen"));

            Do("dclick LanguageButton");
            Do("dclick Language6");
            Assert.Equal(6, PlayerPrefs.GetInt("langID"));
            Assert.Contains("[StartButton] Начать игру", Screen());

            Do("dclick QuitButton");
            Assert.True(EngineLoop.QuitRequested);
        }
    }
}

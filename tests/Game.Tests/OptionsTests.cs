using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // The options screens, driven through the start's input as a user would: the game's OptionsMainMenu,
    // OptionsPauseMenu, their tabs and lines, the options (OptionsMaster) and the key bindings (KeyBindManager) do the
    // work; the localization table gives every text shown.
    public class OptionsTests
    {
        [Fact]
        public void MainMenuOptionsAreSavedAndShownOnTheNextStart()
        {
            using (var home = new TempHome())
            {
                Program.Start();
                Do("dclick OptionsButton");
                Do("click RightArrow");
                Assert.Contains("[MultichoiceOptionLine(Clone)] OFF", Screen());
                Do("dclick GameTabButton");
                for (int i = 0; i < 5; i++)
                    Do("click LeftArrow");
                Assert.Contains("[SoundVolume] 50%", Screen());
                Do("dclick ControlsTabButton");
                Do("dclick KeyOptionLine(Clone)");
                Do("key Z");
                Do("dclick ApplyButton");
                string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));
                Assert.Contains("\"vSync\":0", saved);
                Assert.Contains("\"Sound\":0.5", saved);
                EngineLoop.Shutdown();
                Assert.Contains("\"KeyBindCode_Keyboard:Up\":122", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));

                Program.Start();
                Do("dclick OptionsButton");
                string video = Screen();
                Assert.Contains("[MultichoiceOptionLine(Clone)] Vertical sync\n[LeftArrow] <\n[MultichoiceOptionLine(Clone)] OFF", video.Replace("\r", ""));
                Do("dclick GameTabButton");
                Assert.Contains("[SoundVolume] 50%", Screen());
                Do("dclick ControlsTabButton");
                Assert.Contains("[KeyOptionLine(Clone)] Move up\n[KeyOptionLine(Clone)] Z", Screen().Replace("\r", ""));
                Assert.Contains("[RestoreDefaultButton] Restore defaults", Screen());
            }
        }

        [Fact]
        public void PauseMenuOptionsApply()
        {
            using (new TempHome())
            {
                PauseMenuOptions();
                Assert.Contains("[VideoTabButton] Video", Screen());
                Do("dclick GameTabButton");
                Do("click LeftArrow#2");
                Assert.Contains("[MusicVolume] 90%", Screen());
                Do("dclick ApplyButton");
                Assert.Equal(0.9f, PlayerPrefs.GetFloat("Music"));
                Assert.Equal(0.9f, BackgroundMusic.Volume);
            }
        }

        // A new game with Anna, up to the pause menu's options.
        static void PauseMenuOptions()
        {
            NewGameTests.HostNewGame();
            Do("dclick Anna");
            NewGameTests.Until(() => Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            NewGameTests.Until(() => Object.FindObjectOfType<NetManager>()?.LocalPlayerServiceLocator != null);
            // The first choice (the skip-tutorial window, whose Back is Play) is taken once the world is generated.
            NewGameTests.Until(() => Object.FindObjectOfType<World>().Generated && Shown("SkipButton"));
            Do("dclick SkipButton");
            Do("key Escape");
            Do("dclick OptionsButton");
        }

        // Every text the menus show (the main menu's in every language, a new game's up to the pause menu's options) is in
        // the table: LocalizationSystem logs a missing id (once in its life: a new home starts a new one) and throws on
        // a language column that a row lacks.
        [Fact]
        public void EveryShownIdHasItsTextInEveryLanguage()
        {
            var missing = new List<string>();
            ILogHandler old = Debug.unityLogger.logHandler;
            Debug.unityLogger.logHandler = new Catch(missing, old);
            try
            {
                using (new TempHome())
                {
                    Program.Start();
                    Do("dclick StartButton");
                    Do("dclick NewGameButton");
                    Do("key Escape");
                    Do("key Escape");
                    for (int language = 0; language <= 11; language++)
                    {
                        Do("dclick LanguageButton");
                        Do("dclick Language" + language % 11);
                        Do("dclick OptionsButton");
                        Do("dclick GameTabButton");
                        Do("dclick ControlsTabButton");
                        Do("key Escape");
                    }
                    Assert.Contains("[StartButton] Start game", Screen());
                    EngineLoop.Shutdown();
                    PauseMenuOptions();
                    Do("dclick ControlsTabButton");
                    Assert.Contains("[RestoreDefaultButton] Restore defaults", Screen());
                }
            }
            finally
            {
                Debug.unityLogger.logHandler = old;
            }
            Assert.Empty(missing);
        }

        sealed class Catch : ILogHandler
        {
            readonly List<string> m_Missing;
            readonly ILogHandler m_Next;

            public Catch(List<string> missing, ILogHandler next)
            {
                m_Missing = missing;
                m_Next = next;
            }

            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                string message = args == null || args.Length == 0 ? format : string.Format(format, args);
                if (message.Contains("Cannot find localization of"))
                    m_Missing.Add(message);
                m_Next.LogFormat(logType, context, format, args);
            }

            public void LogException(System.Exception exception, Object context)
            {
                if (exception.StackTrace?.Contains("LocalizationSystem") == true)
                    m_Missing.Add(exception.Message);
                m_Next.LogException(exception, context);
            }
        }
    }
}

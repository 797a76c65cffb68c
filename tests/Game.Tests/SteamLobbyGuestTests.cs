using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Host;
using Steamworks;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // A Steam lobby's game with guests that are other processes of the start (each another user of the machine, as a
    // second player's game is): they find the game, join, pick and accept through the start's commands.
    public class SteamLobbyGuestTests
    {
        // Two guests join the user's Public game and each picks a character that is free (the third player takes one
        // beyond Anna and William); the first guest accepts, the host right after it, then the other guest: each leaves
        // the skip window for the HUD.
        [Fact]
        public void ThreePlayersPickTheirCharactersAndEachReachesTheHudWhenTheHostAcceptsRightAfterTheGuests()
        {
            using (var home = new TempHome())
                SteamLobbyTests.LoggedOn(home, () =>
                {
                    Program.Start();
                    foreach (string command in new[] { "dclick StartButton", "dclick NewGameButton", "dclick PublicButton",
                                 "dclick ServerNameInput", "type Island", "dclick StartGameButton" })
                        Do(command);
                    using (var william = new Guest(home, "Guest1", 2001))
                    using (var chang = new Guest(home, "Guest2", 2002))
                    {
                        foreach (Guest guest in new[] { william, chang })
                        {
                            foreach (string command in new[] { "dclick StartButton", "dclick MultiplayerButton",
                                         "dclick EditSelectable", "type Island", "dclick FindButton" })
                                guest.Do(command);
                            guest.Until("dclick ServerLine(Clone)", () => Screen().Contains(guest.Name));
                            guest.Until("dclick ReadyButton", () => Screen().Replace("\r", "").Contains(guest.Name + "\n(Ready)"));
                        }
                        Do("dclick StartButton");
                        NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<BrandNewUI.PlayerSelectorUI>() != null);
                        var client = UnityEngine.Object.FindObjectOfType<NetManager>().Client;
                        Do("dclick Anna");
                        william.Until("dclick William", () => client.SelectedCharacters.ContainsValue(PlayerCharacter.William));
                        chang.Until("dclick Chang", () => client.SelectedCharacters.ContainsValue(PlayerCharacter.Chang));
                        Assert.Equal(3, client.SelectedCharacters.Count);

                        var server = (ServerDirector)typeof(NetManager).GetField("m_ServerDirector", BindingFlags.Instance | BindingFlags.NonPublic)
                            .GetValue(UnityEngine.Object.FindObjectOfType<NetManager>());
                        william.Until("dclick AcceptButton", () => server.PlayerInfos.Count() == 1);
                        Do("dclick AcceptButton");
                        chang.Until("dclick AcceptButton", () => server.PlayerInfos.Count() == 3);
                        World world = UnityEngine.Object.FindObjectOfType<World>();
                        NewGameTests.Until(() => world.Generated && Shown("SkipButton"));
                        Do("dclick SkipButton");
                        Assert.DoesNotContain("[SkipButton]", Screen());
                        Assert.Contains("(Health)", Screen());
                        foreach (Guest guest in new[] { william, chang })
                            guest.Until("dclick SkipButton", () => guest.Screen("show").Contains("(Health)"));
                        Assert.Contains("player Chang(Clone)", chang.Screen("look"));
                    }
                });
        }

        // Another start, run as a process of its own by another user (its own home, persona and account) in this
        // machine's shared Steam folder; its input is the start's commands.
        sealed class Guest : IDisposable
        {
            readonly Process m_Process;
            readonly StringBuilder m_Output = new StringBuilder();

            public readonly string Name;

            public Guest(TempHome home, string name, uint account)
            {
                Name = name;
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
                    { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                start.Environment["HOME"] = Directory.CreateDirectory(Path.Combine(home.Path, name)).FullName;
                start.Environment["STEAM_STANDIN_LOGGED_ON"] = "1";
                start.Environment["STEAM_STANDIN_DIR"] = SteamStandIn.Folder;
                start.Environment["STEAM_STANDIN_PERSONA"] = name;
                start.Environment["STEAM_STANDIN_ACCOUNT"] = account.ToString();
                m_Process = Process.Start(start);
                m_Process.OutputDataReceived += (_, e) => { lock (m_Output) m_Output.AppendLine(e.Data); };
                m_Process.ErrorDataReceived += (_, e) => { };
                m_Process.BeginOutputReadLine();
                m_Process.BeginErrorReadLine();
            }

            public void Do(string command) => m_Process.StandardInput.WriteLine(command);

            // What the guest prints for the command (show or look), the user's game running meanwhile; `help` marks its end.
            public string Screen(string command)
            {
                lock (m_Output) m_Output.Clear();
                Do(command);
                Do("help");
                Run(() => { lock (m_Output) return m_Output.ToString().Contains("commands:"); });
                lock (m_Output) return m_Output.ToString();
            }

            // Gives the command again, the user's game running meanwhile, until the condition holds (the guest's game
            // takes what comes over the network in real time).
            public void Until(string command, Func<bool> done)
            {
                for (int i = 0; i < 30 && !done(); i++)
                {
                    Do(command);
                    Run(done);
                }
                Assert.True(done(), Name + ": " + command);
            }

            static void Run(Func<bool> done)
            {
                var clock = Stopwatch.StartNew();
                while (!done() && clock.Elapsed < TimeSpan.FromSeconds(3))
                {
                    Program.Frames(1);
                    System.Threading.Thread.Sleep(1);
                }
            }

            public void Dispose()
            {
                m_Process.StandardInput.Close();
                if (!m_Process.WaitForExit(10000))
                    m_Process.Kill();
                m_Process.Dispose();
            }
        }
    }
}

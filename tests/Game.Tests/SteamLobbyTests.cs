using System;
using System.IO;
using System.Text;
using Host;
using Steamworks;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    // Games through Steam lobbies, driven through the start's input as a user would: the game's SteamLobby, Lobby,
    // ServerBrowser and its tabs do the work. The other player is a second user of the Steam stand-in in this process,
    // whose calls are those that its game would make.
    public class SteamLobbyTests
    {
        // The user hosts a Public game through the lobby screen: another user finds it, joins, gets ready and
        // chats; Start takes the lobby into the game over Steam's P2P.
        [Fact]
        public void HostedLobbyIsFoundAndJoinedAndStartsTheGame()
        {
            using (var home = new TempHome())
                LoggedOn(home, () =>
                {
                    Program.Start();
                    Do("dclick StartButton");
                    Do("dclick NewGameButton");
                    Do("dclick PublicButton");
                    Do("dclick ServerNameInput");
                    Do("type Island");
                    Do("dclick StartGameButton");
                    Assert.Contains("[StartButton] Start", Screen());

                    CSteamID host = SteamStandIn.ActiveUser;
                    CSteamID guest = SteamStandIn.ActiveUser = SteamStandIn.AddUser("Guest");
                    SteamMatchmaking.AddRequestLobbyListStringFilter("name", "Island", ELobbyComparison.k_ELobbyComparisonEqual);
                    SteamMatchmaking.RequestLobbyList();
                    CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(0);
                    SteamMatchmaking.JoinLobby(lobby);
                    SteamMatchmaking.SetLobbyMemberData(lobby, "ready", "false");
                    // While the guest is not ready, the gamepad's Menu button starts nothing, as Start cannot be pressed.
                    SteamStandIn.ActiveUser = host;
                    Do("key JoystickButton7");
                    Assert.True(Shown("Lobby"));
                    SteamStandIn.ActiveUser = guest;
                    SteamMatchmaking.SetLobbyMemberData(lobby, "ready", "true");
                    byte[] hello = Encoding.UTF8.GetBytes("hello");
                    SteamMatchmaking.SendLobbyChatMsg(lobby, hello, hello.Length);
                    SteamStandIn.ActiveUser = host;
                    Program.Frames(Program.SettleFrames);
                    string screen = Screen();
                    Assert.Contains("Guest\n(Ready)\n[KickButton] Kick", screen.Replace("\r", ""));
                    Assert.Contains("Guest joined the lobby.", screen);
                    Assert.Contains("Guest: </color>hello", screen);

                    Do("dclick StartButton");
                    NewGameTests.Until(() => UnityEngine.Object.FindObjectOfType<BrandNewUI.PlayerSelectorUI>() != null);
                    Assert.True(SteamMatchmaking.GetLobbyGameServer(lobby, out _, out _, out CSteamID server));
                    Assert.Equal(host, server);
                });
        }

        // Another user hosts a Public game; the user finds it by name in the server browser and joins it, the lobby
        // screen shows both, and the game is listed among the recent servers, from which it is joined again
        // with the gamepad, as from the friends' tab.
        [Fact]
        public void BrowserFindsAnotherUsersLobbyAndJoinsIt()
        {
            using (var home = new TempHome())
                LoggedOn(home, () =>
                {
                    Program.Start();
                    OthersLobby();

                    Do("dclick StartButton");
                    Do("dclick MultiplayerButton");
                    // A friend's game picked on the friends' tab is not joined from the find tab, where nothing is picked.
                    Do("dclick FriendsServersTabButton");
                    Assert.Contains("[ServerLine(Clone)] Harbour", Screen());
                    Do("click ServerLine(Clone)");
                    Do("dclick FindServerTabButton");
                    Do("dclick JoinGameButton");
                    Assert.False(Shown("Lobby"));
                    Do("dclick EditSelectable");
                    Do("type Harbour");
                    Do("dclick FindButton");
                    Assert.Contains("[ServerLine(Clone)] Harbour", Screen());
                    Do("click ServerLine(Clone)");
                    // The pick holds through the search's repeat every 5 s.
                    Program.Frames(6 * 60);
                    Do("dclick JoinGameButton");
                    Assert.True(Shown("Lobby"));
                    string screen = Screen();
                    Assert.Contains("Other\n(Ready)", screen.Replace("\r", ""));
                    Assert.Contains("[ReadyButton] Ready", screen);

                    Do("key Escape");
                    Do("dclick RecentServersTabButton");
                    Program.Frames(Program.SettleFrames);
                    Assert.Contains("[ServerLine(Clone)] Harbour", Screen());
                    // With the gamepad (its Y button, unused here, takes the menu to it and focuses the line), the game is joined
                    // though the list is refreshed (every 5 s) on the way: here between A (from the line to Join) and A (join),
                    // on the friends' tab while the line has the focus.
                    Do("key JoystickButton3");
                    Do("key JoystickButton0");
                    Program.Frames(6 * 60);
                    Do("key JoystickButton0");
                    Assert.True(Shown("Lobby"));
                    Do("key Escape");
                    Do("dclick FriendsServersTabButton");
                    Assert.Contains("[ServerLine(Clone)] Harbour", Screen());
                    Do("key JoystickButton3");
                    Program.Frames(6 * 60);
                    Do("key JoystickButton0");
                    Do("key JoystickButton0");
                    Assert.True(Shown("Lobby"));
                });
        }

        // A friend in a lobby invites the user through Steam's overlay: the user's game joins the lobby and shows it.
        [Fact]
        public void OverlayInviteTakesTheUserIntoTheFriendsLobby()
        {
            using (var home = new TempHome())
                LoggedOn(home, () =>
                {
                    Program.Start();
                    CSteamID user = SteamStandIn.ActiveUser;
                    CSteamID lobby = OthersLobby();
                    SteamStandIn.ActiveUser = SteamMatchmaking.GetLobbyOwner(lobby);
                    SteamFriends.ActivateGameOverlayInviteDialog(lobby);
                    SteamStandIn.ActiveUser = user;
                    Program.Frames(Program.SettleFrames);
                    Assert.True(Shown("Lobby"));
                    Assert.Contains("Other\n(Ready)", Screen().Replace("\r", ""));
                    Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(lobby));
                    // Ready, the user stays in the lobby when the friend invites again: the dialog lists only friends not in it.
                    Do("dclick ReadyButton");
                    SteamStandIn.ActiveUser = SteamMatchmaking.GetLobbyOwner(lobby);
                    SteamFriends.ActivateGameOverlayInviteDialog(lobby);
                    SteamStandIn.ActiveUser = user;
                    Program.Frames(Program.SettleFrames);
                    Assert.Equal("true", SteamMatchmaking.GetLobbyMemberData(lobby, user, "ready"));
                    // Invited into another friend's lobby, the user leaves this one for it; a later invite still reaches the user.
                    foreach (CSteamID next in new[] { OthersLobby("Third", "Cove"), lobby })
                    {
                        SteamStandIn.ActiveUser = SteamMatchmaking.GetLobbyOwner(next);
                        SteamMatchmaking.InviteUserToLobby(next, user);
                        SteamStandIn.ActiveUser = user;
                        Program.Frames(Program.SettleFrames);
                        Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(next));
                        Assert.Contains(SteamMatchmaking.GetLobbyData(next, "name"), Screen());
                    }
                });
        }

        // Another user of this process hosts a Public game ("Harbour") in a lobby, ready; its game's lobby data.
        static CSteamID OthersLobby(string host = "Other", string name = "Harbour")
        {
            CSteamID user = SteamStandIn.ActiveUser;
            SteamStandIn.ActiveUser = SteamStandIn.AddUser(host);
            SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 8);
            SteamMatchmaking.AddRequestLobbyListStringFilter("name", "", ELobbyComparison.k_ELobbyComparisonEqual);
            SteamMatchmaking.RequestLobbyList();
            CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(0);
            foreach (var (key, value) in new[] { ("name", name), ("host_name", host), ("version", Application.version),
                         ("lobby_type", "Public"), ("game_mode", "EZ"), ("password", ""), ("friendly_fire", "False"), ("region", "EU") })
                SteamMatchmaking.SetLobbyData(lobby, key, value);
            SteamMatchmaking.SetLobbyMemberData(lobby, "ready", "true");
            SteamStandIn.ActiveUser = user;
            return lobby;
        }

        // The stand-in's users are logged on to Steam, their machine's shared state in a folder of the test's home.
        internal static void LoggedOn(TempHome home, Action drive)
        {
            string folder = SteamStandIn.Folder;
            SteamStandIn.Folder = Path.Combine(home.Path, "steam");
            SteamStandIn.LoggedOn = true;
            try
            {
                drive();
            }
            finally
            {
                EngineLoop.Shutdown();
                SteamStandIn.Folder = folder;
                SteamStandIn.LoggedOn = false;
            }
        }
    }
}

// The multiplayer parts of the scenes: the menu's lobby screen and the server browser's tabs (their lines are
// prefabs), and the world scene's chat window. What only holds other objects is filled by SceneBuilder.Fill; the
// labels, prefabs, lists that scroll and colours that the code reads are set here.
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class SessionObjects
    {
        // The lobby: its members (a line each, with the ready mark and the host's kick button), its chat, the server's
        // name, host and mode, and Start (the host's) or Ready (a guest's).
        public static void Lobby(Component screen, Transform t)
        {
            Label(t, "Title", "MainMenu:Lobby");
            Set(screen, "m_ServerName", Label(t, "ServerName", "", true));
            Set(screen, "m_HostName", Label(t, "HostName", "", true));
            Set(screen, "m_GameMode", Label(t, "GameMode", "", true));
            Sprite ready = Mark("Ready"), notReady = Mark("Not ready");
            Set(screen, "m_ReadyMarkSprite", ready);
            Set(screen, "m_NotReadyMarkSprite", notReady);
            Set(screen, "m_PlayerLobbyLinesRoot", Obj("PlayerLines", t).GetComponent<RectTransform>());
            Set(screen, "m_LobbyLinePrefab", LobbyLine(ready, notReady));
            Set(screen, "m_ChatLinesRoot", Obj("ChatLines", t).GetComponent<RectTransform>());
            GameObject chatLine = EngineLoop.NewPrefab("LobbyChatLine");
            chatLine.AddComponent<RectTransform>();
            Component chat = Add(chatLine, "BrandNewUI.LobbyChatLine");
            Set(chat, "m_MainText", Label(chatLine.transform, "Text", "", true));
            Set(chat, "m_PlayerColor", new Color(1f, 0.8f, 0.3f));
            Set(chat, "m_InfoColor", Color.gray);
            Set(screen, "m_LobbyChatLinePrefab", chat);
            Set(screen, "m_EditTextChat", MenuScenes.TextInput(t, "EditTextChat", "Options:Controls:Chat"));
            Set(screen, "m_StartButton", MenuScenes.Button(t, "StartButton", "BrandNewUI.CustomSelectable", "Start", true));
            Component readyButton = MenuScenes.Button(t, "ReadyButton", "BrandNewUI.CustomSelectable", "Ready", true);
            Set(screen, "m_ReadyButton", readyButton);
            Set(screen, "m_ReadyButtonMark", Obj("ReadyMark", readyButton.transform).AddComponent<Image>());
            Set(screen, "m_InviteFriendButton", MenuScenes.Button(t, "InviteFriendButton", "BrandNewUI.CustomSelectable", "PauseMenu:InviteFriend"));
        }

        // The news panel (the version button opens it, Back closes it): its heading, and the last news's title, date and
        // text, empty while no news was downloaded (there is no internet).
        public static void News(GameObject news)
        {
            Label(news.transform, "Heading", "News", true);
            Component panel = Get(news, "BrandNewUI.News");
            Set(panel, "m_Title", Label(news.transform, "Title", "", true));
            Set(panel, "m_Date", Label(news.transform, "Date", "", true));
            Set(panel, "m_Content", Label(news.transform, "Content", "", true));
        }

        // A sprite whose name the screen shows (the art is missing).
        internal static Sprite Mark(string name)
        {
            Sprite sprite = BlankSprite();
            sprite.name = name;
            return sprite;
        }

        static Component LobbyLine(Sprite ready, Sprite notReady)
        {
            GameObject prefab = EngineLoop.NewPrefab("PlayerLobbyLine");
            prefab.AddComponent<RectTransform>();
            Component line = Add(prefab, "BrandNewUI.PlayerLobbyLine");
            Set(line, "m_ReadyMarkSprite", ready);
            Set(line, "m_NotReadyMarkSprite", notReady);
            Set(line, "m_PlayerName", Label(prefab.transform, "PlayerName", "", true));
            Set(line, "m_ReadyMark", Obj("ReadyMark", prefab.transform).AddComponent<Image>());
            Set(line, "m_Background", prefab.AddComponent<Image>());
            Set(line, "m_KickButton", MenuScenes.Button(prefab.transform, "KickButton", "BrandNewUI.CustomSelectable", "Kick", true));
            FillTree(prefab);
            return line;
        }

        // A tab of the server browser: its list of servers (a line each, in a list that scrolls) and the text shown
        // when there is none; the find tab has the name field and Find.
        public static void ServerTab(Component tab, Transform t)
        {
            Set(tab, "m_NoServersText", Label(t, "NoServers", "No servers", true));
            Set(tab, "m_ServerLinePrefab", ServerLine());
            ScrollRect scroll = MenuScenes.ScrollView(t, "ServerList", "ServerLineContainer");
            Set(tab, "m_ServerLineContainer", scroll.content);
            Set(tab, "m_ScrollToSelection", Add(scroll.gameObject, "BrandNewUI.ScrollToSelection"));
            if (tab.GetType().Name != "FindServer")
                return;
            Set(tab, "m_EditSelectable", MenuScenes.TextInput(t, "EditSelectable", "MainMenu:StartGame:ServerName"));
            Set(tab, "m_FindButton", MenuScenes.Button(t, "FindButton", "BrandNewUI.OutlineSelectable", "Find", true));
        }

        // A line of the server list (a prefab): the server's name, host, players and friendly fire; a lock when it has a password.
        static Component ServerLine()
        {
            GameObject prefab = EngineLoop.NewPrefab("ServerLine");
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<Image>();
            Component line = Add(prefab, "BrandNewUI.ServerLine");
            string[] texts = { "m_ServerNameText", "m_HostNameText", "m_PlayersCountText", "m_FriendlyFireText" };
            var labels = new Text[texts.Length];
            for (int i = 0; i < texts.Length; i++)
                Set(line, texts[i], labels[i] = Label(prefab.transform, ObjectName(texts[i]), "", true));
            Set(line, "m_ServerPasswordImage", Obj("PasswordLock", prefab.transform).AddComponent<Image>());
            Set(Get(prefab, "BrandNewUI.BrowserLineSelectable"), "m_Texts", labels);
            FillTree(prefab);
            return line;
        }

        // The pause menu's list of players: a line each (a prefab: name, days survived, ping, the line's selectable)
        // and the buttons for the selected player (the host's kick, mute, profile); the host's server access.
        public static void PauseMenuPlayers(Component menu, Transform t)
        {
            GameObject prefab = EngineLoop.NewPrefab("PlayerLine");
            prefab.AddComponent<RectTransform>();
            Component line = Add(prefab, "BrandNewUI.PauseMenuPlayerLine");
            Set(line, "m_Background", prefab.AddComponent<Image>());
            GameObject selectable = Obj("PlayerLineSelectable", prefab.transform, "BrandNewUI.OutlineSelectable");
            Set(line, "m_Selectable", Get(selectable, "BrandNewUI.OutlineSelectable"));
            Set(line, "m_PlayerNickname", Label(selectable.transform, "Nickname", "", true));
            Set(line, "m_DaysCountText", Label(selectable.transform, "Days", "", true));
            Set(line, "m_PingText", Label(selectable.transform, "Ping", "", true));
            FillTree(prefab);
            Set(menu, "m_PlayerLinePrefab", line);
            GameObject buttons = Obj("PlayerLineButtonsRoot", t);
            Set(menu, "m_PlayerLineButtonsRoot", buttons.GetComponent<RectTransform>());
            Set(menu, "m_ProfileButton", MenuScenes.Button(buttons.transform, "ProfileButton", "BrandNewUI.OutlineSelectable", "Profile", true));
            Component mute = MenuScenes.Button(buttons.transform, "MuteButton", "BrandNewUI.OutlineSelectable", "", true);
            Set(menu, "m_MuteButton", mute);
            Set(menu, "m_MuteButtonText", mute.GetComponentInChildren<Text>(true));
            Set(menu, "m_BanButton", MenuScenes.Button(buttons.transform, "BanButton", "BrandNewUI.OutlineSelectable", "Kick", true));

            // The host's server access: private, friends or public, the current one marked.
            GameObject prefs = Obj("ServerPrefs", t, "BrandNewUI.ServerPrefsWidget");
            Component widget = Get(prefs, "BrandNewUI.ServerPrefsWidget");
            GameObject content = Obj("MainContent", prefs.transform);
            Set(widget, "m_MainContent", content);
            foreach (string access in new[] { "Private", "Friends", "Public" })
            {
                Component option = MenuScenes.Button(content.transform, access + "Selectable", "BrandNewUI.OutlineSelectable", "MainMenu:Visibility:" + access);
                Set(widget, "m_" + access + "Selectable", option);
                Set(widget, "m_" + access + "Image", Obj("Mark", option.transform).AddComponent<Image>());
                Set(widget, "m_" + access + "SelectedSprite", Mark("Selected"));
            }
            Set(menu, "m_ServerPrefs", widget);
        }

        // The chat window of the player's UI (Return opens it): its messages (a prefab each) in a list that scrolls,
        // and the input field with its selectable.
        public static PlayerUIBehaviour ChatWindow(Transform uiRoot)
        {
            GameObject go = Obj("ChatWindow", uiRoot);
            var window = go.AddComponent<ChatWindow>();
            GameObject prefab = EngineLoop.NewPrefab("ChatMessageByPlayer");
            prefab.AddComponent<RectTransform>();
            Component message = Add(prefab, "BrandNewUI.ChatMessageByPlayer");
            Set(message, "m_PlayerNicknameText", Label(prefab.transform, "Nickname", "", true));
            Set(message, "m_MessageText", Label(prefab.transform, "Message", "", true));
            FillTree(prefab);
            Set(window, "m_ChatMessageByPlayer", message);
            ScrollRect scroll = MenuScenes.ScrollView(go.transform, "Messages", "MessagesRoot");
            Set(window, "m_Scroll", scroll);
            Set(window, "m_MessagesRoot", scroll.content);
            GameObject input = Obj("ChatInput", go.transform);
            var field = input.AddComponent<InputField>();
            Set(window, "m_InputField", field);
            Set(window, "m_InputFieldSelectable", Add(input, "BrandNewUI.OutlineSelectable"));
            Fill(window);
            return window;
        }

        static Text Label(Transform parent, string name, string label, bool plain = false) => MenuScenes.Label(parent, name, label, plain);
    }
}

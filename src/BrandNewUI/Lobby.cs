/*
 * Drives the multiplayer lobby screen on top of Steam matchmaking. OnEnable reads the owner, local
 * user and lobby IDs, shows the host-only or guest-only controls, subscribes to button, chat-field
 * and lobby events, and builds the player list and lobby info; OnDisable removes the same
 * subscriptions. The player list is rebuilt from MainMenuManager.Lobby.Members on every member
 * update, and the start control unlocks only when all members are ready. Ready state, chat and the
 * host's kick and close-lobby commands travel through Steam lobby member data or lobby chat
 * messages rather than local state. Leaving goes through BackAction, which also calls Lobby.Leave
 * while the screen is enabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

namespace BrandNewUI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CustomSelectableRoot))]
    public class Lobby : MainMenuUIBehaviour
    {
        [SerializeField, Header("PlayerList")] Sprite m_ReadyMarkSprite;
        [SerializeField] Sprite m_NotReadyMarkSprite;
        [SerializeField] PlayerLobbyLine m_LobbyLinePrefab;
        [SerializeField] KeyHint m_BackHint;
        [SerializeField] GameObject m_HostHintsRoot;
        [SerializeField] KeyHint m_PadStartHint;
        [SerializeField] EditableSelectable m_EditTextChat;
        [SerializeField] RectTransform m_PlayerLobbyLinesRoot;
        /// <summary>
        /// Rows now shown in the player list, real members first and then empty placeholders; each
        /// member update destroys and refills it.
        /// </summary>
        List<PlayerLobbyLine> m_LobbyPlayerLines = new List<PlayerLobbyLine>();
        [SerializeField, Header("Chat")] RectTransform m_ChatLinesRoot;
        [SerializeField] LobbyChatLine m_LobbyChatLinePrefab;
        /// <summary>
        /// Chat and info rows in creation order; only ClearChat empties it, when the screen is
        /// enabled again.
        /// </summary>
        List<LobbyChatLine> m_LobbyChatLines = new List<LobbyChatLine>();
        [SerializeField, Header("ServerInfo")] Text m_ServerName;
        [SerializeField] Text m_HostName;
        [SerializeField] Text m_GameMode;
        [SerializeField, Header("Buttons")] CustomSelectable m_StartButton;
        [SerializeField] CustomSelectable m_ReadyButton;
        [SerializeField] CustomSelectable m_InviteFriendButton;
        [SerializeField] Image m_ReadyButtonMark;
        /// <summary>
        /// Captured in OnEnable; every host check compares m_MyID to m_HostID, so whether this
        /// client is host stays fixed until the next enable.
        /// </summary>
        CSteamID m_MyID;
        CSteamID m_HostID;
        CSteamID m_LobbyID;
        /// <summary>
        /// Member picked in the kick popup, kept until that popup is confirmed.
        /// </summary>
        SteamLobby.LobbyMember m_CashedKickedMember;

        MappingSet m_BackMappings;
        MappingSet m_GPadStartMappings;

        public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            base.Init(mainMenuManager, changeStateAction, backAction);

            m_BackHint.Init(Root.MappingController);
            m_PadStartHint.Init(Root.MappingController);
            m_EditTextChat.Init(Root.MappingController);

            // The Back and Chat keys work only between the RegisterMapping in OnEnable and the
            // UnregisterMapping in OnDisable.
            m_BackMappings = new MappingSet("Lobby_Back",
                new Dictionary<InputAction, System.Action<InputKeyActionType>>
                {
                    {InputAction.Back, OnBack },
                    {InputAction.Chat, OnChat },
                });
            // The gamepad Menu key starts the match through OnQuickStart.
            m_GPadStartMappings = new MappingSet("Lobby_Back",
                new Dictionary<InputAction, System.Action<InputKeyActionType>>
                {
                    {InputAction.Menu, OnQuickStart },
                });
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Root.MappingController.RegisterMapping(m_BackMappings);
            Root.MappingController.RegisterMapping(m_GPadStartMappings);

            m_HostID = SteamMatchmaking.GetLobbyOwner(MainMenuManager.Lobby.ID);
            m_MyID = SteamUser.GetSteamID();
            m_LobbyID = MainMenuManager.Lobby.ID;

            // Reset here; for the host, OnLobbyMembersUpdated below replaces it with the all-ready
            // result.
            m_StartButton.Interactable = true;
            m_StartButton.gameObject.SetActive(m_MyID == m_HostID);
            m_ReadyButton.gameObject.SetActive(m_MyID != m_HostID);
            m_HostHintsRoot.SetActive(m_MyID == m_HostID);

            m_StartButton.Submited += OnStartSubmited;
            m_ReadyButton.Submited += OnReadySubmited;
            m_InviteFriendButton.Submited += OnInviteFriendSubmited;
            m_EditTextChat.Accepted += OnEditTextChatAccepted;
            MainMenuManager.Lobby.LobbyMembersUpdated += OnLobbyMembersUpdated;
            MainMenuManager.Lobby.ChatMessageReceived += OnChatMessageReceived;
            MainMenuManager.Lobby.MemberJoined += OnMemberJoined;
            MainMenuManager.Lobby.MemberLeft += OnMemberLeft;
            MainMenuManager.Lobby.WasKicked += OnWasKicked;
            MainMenuManager.Lobby.HostLeft += OnHostLeft;

            // While enabled, every BackAction call also leaves the Steam lobby; OnDisable removes
            // the handler so it is not added twice on the next enable.
            BackAction += MainMenuManager.Lobby.Leave;

            // Builds the player list and the start-button state at once instead of waiting for the
            // first member update.
            OnLobbyMembersUpdated();
            FillLobbyInfo();
            ClearChat();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Root.MappingController.UnregisterMapping(m_BackMappings);
            Root.MappingController.UnregisterMapping(m_GPadStartMappings);

            m_StartButton.Submited -= OnStartSubmited;
            m_ReadyButton.Submited -= OnReadySubmited;
            m_InviteFriendButton.Submited -= OnInviteFriendSubmited;
            m_EditTextChat.Accepted -= OnEditTextChatAccepted;
            MainMenuManager.Lobby.LobbyMembersUpdated -= OnLobbyMembersUpdated;
            MainMenuManager.Lobby.ChatMessageReceived -= OnChatMessageReceived;
            MainMenuManager.Lobby.MemberJoined -= OnMemberJoined;
            MainMenuManager.Lobby.MemberLeft -= OnMemberLeft;
            MainMenuManager.Lobby.WasKicked -= OnWasKicked;
            MainMenuManager.Lobby.HostLeft -= OnHostLeft;
            // A kick or close-lobby popup may still be open when the screen closes; dropping both
            // handlers keeps a later confirmation from sending a lobby command.
            MainMenuManager.PopUp.Confirmed -= OnKickPopUpConfirmed;
            MainMenuManager.PopUp.Confirmed -= OnExitConfirm;
            BackAction -= MainMenuManager.Lobby.Leave;
        }

        private void OnInviteFriendSubmited(CustomSelectable a)
        {
            SteamFriends.ActivateGameOverlayInviteDialog(m_LobbyID);
        }

        private void OnStartSubmited(CustomSelectable a)
        {
            LobbyStart();
        }

        private void OnReadySubmited(CustomSelectable a)
        {
            // The "ready" member data is a string; SteamLobby.OnLobbyEnter sets it to "false" for
            // every guest before this screen opens, so it is "true" or "false" here.
            if (Convert.ToBoolean(SteamMatchmaking.GetLobbyMemberData(m_LobbyID, m_MyID, "ready")))
            {
                // The on-screen ready mark is not changed here; OnLobbyMembersUpdated redraws it
                // from member data when the lobby raises LobbyMembersUpdated.
                SteamMatchmaking.SetLobbyMemberData(m_LobbyID, "ready", "false");
            }
            else
            {
                SteamMatchmaking.SetLobbyMemberData(m_LobbyID, "ready", "true");
            }
        }

        private void OnQuickStart(InputKeyActionType type)
        {
            // Only the release fires, so one press does not start the match twice; like the start
            // button, it starts the match only once every member is ready.
            if (type != InputKeyActionType.Up || !m_StartButton.Interactable) return;

            LobbyStart();
        }

        /// <summary>
        /// Only the lobby owner can start matchmaking; for a guest the call does nothing.
        /// </summary>
        private void LobbyStart()
        {
            if (m_MyID == m_HostID)
            {
                MainMenuManager.StartHostMM();
            }
        }

        private void OnLobbyMembersUpdated()
        {
            // The whole list is destroyed and rebuilt rather than patched, so joins, leaves and
            // ready changes all take the same path.
            ClearLobbyLines();

            foreach (var member in MainMenuManager.Lobby.Members)
            {
                var line = Instantiate(m_LobbyLinePrefab, m_PlayerLobbyLinesRoot);
                // A kick button shows only on the host's screen, and only on other members' rows.
                line.SetPlayer(member, m_HostID == m_MyID && member.ID != m_MyID);
                line.PlayerKicked += OnPlayerKicked;
                m_LobbyPlayerLines.Add(line);

                if (member.ID == m_MyID)
                {
                    m_ReadyButtonMark.sprite = member.IsReady ? m_ReadyMarkSprite : m_NotReadyMarkSprite;
                }
            }

            // Pads the list to eight rows with empty placeholders; for example, three members give
            // five empty rows, and eight or more members add none.
            for (int i = m_LobbyPlayerLines.Count; i < 8; i++)
            {
                var spawnedInputLabel = Instantiate(m_LobbyLinePrefab, m_PlayerLobbyLinesRoot);
                spawnedInputLabel.SetEmpty();
                m_LobbyPlayerLines.Add(spawnedInputLabel);
            }

            // Any member, host included, who does not report IsReady keeps the start button
            // disabled; guests skip this because their start button is hidden.
            if (m_MyID == m_HostID)
            {
                bool allReady = true;
                foreach (var player in MainMenuManager.Lobby.Members)
                {
                    if (!player.IsReady)
                    {
                        allReady = false;
                        break;
                    }
                }

                m_StartButton.Interactable = allReady;
            }
        }

        private void ClearLobbyLines()
        {
            foreach (var line in m_LobbyPlayerLines)
            {
                line.PlayerKicked -= OnPlayerKicked;
                Destroy(line.gameObject);
            }

            m_LobbyPlayerLines.Clear();
        }

        private void FillLobbyInfo()
        {
            m_ServerName.text = SteamMatchmaking.GetLobbyData(m_LobbyID, "name");
            m_HostName.text = SteamMatchmaking.GetLobbyData(m_LobbyID, "host_name");
            // Only the two known modes set the label; any other value leaves the previous text of
            // m_GameMode in place.
            switch (SteamMatchmaking.GetLobbyData(m_LobbyID, "game_mode").TryParseEnum<GameMode>())
            {
                case GameMode.Norm:
                    m_GameMode.text = "MainMenu:Mode:Classic".T();
                    break;
                case GameMode.EZ:
                    m_GameMode.text = "MainMenu:Mode:Easy".T();
                    break;
                default:
                    break;
            }
        }

        private void OnChat(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Up) return;

            m_EditTextChat.Submit();
        }

        private void OnEditTextChatAccepted()
        {
            // Empty input is dropped, and so is any text containing a slash, the prefix of the
            // /kick_ and /hostleft_ commands sent over this same chat channel.
            if (string.IsNullOrEmpty(m_EditTextChat.Text)) return;
            if (m_EditTextChat.Text.Contains("/")) return;

            // Sent as UTF-8 bytes with their exact length; the field is cleared only after the
            // send.
            var b = Encoding.UTF8.GetBytes(m_EditTextChat.Text);
            SteamMatchmaking.SendLobbyChatMsg(m_LobbyID, b, b.Length);
            m_EditTextChat.Text = string.Empty;
        }

        private void OnChatMessageReceived(CSteamID user, string msg)
        {
            var line = Instantiate(m_LobbyChatLinePrefab, m_ChatLinesRoot);
            // The sender name comes from the Steam persona of the CSteamID, not from lobby member
            // data.
            line.ShowAsPlayerMessage(SteamFriends.GetFriendPersonaName(user), msg);
            m_LobbyChatLines.Add(line);
        }

        private void ClearChat()
        {
            foreach (var line in m_LobbyChatLines)
            {
                Destroy(line.gameObject);
            }

            m_LobbyChatLines.Clear();
        }

        private void OnMemberLeft(CSteamID user, uint flags)
        {
            SendInfoToChat(SteamFriends.GetFriendPersonaName(user) + " left the lobby.");
        }

        private void OnMemberJoined(CSteamID user)
        {
            SendInfoToChat(SteamFriends.GetFriendPersonaName(user) + " joined the lobby.");
        }

        /// <summary>
        /// Info rows share m_LobbyChatLines with player messages, so ClearChat removes both.
        /// </summary>
        private void SendInfoToChat(string text)
        {
            var line = Instantiate(m_LobbyChatLinePrefab, m_ChatLinesRoot);
            line.ShowAsInfoMessage(text);
            m_LobbyChatLines.Add(line);
        }

        private void OnPlayerKicked(SteamLobby.LobbyMember member)
        {
            // Guest screens show no kick buttons, but the host check is made again here.
            if (m_HostID != m_MyID) return;

            m_CashedKickedMember = member;
            MainMenuManager.ShowPopup("PopupWindow:Kick:Title".T() + member.Name + "?", "MainMenu:Multiplayer:Message:Kicking".T(), null, true, null, null);
            // Subscribed for this popup only; OnKickPopUpConfirmed unsubscribes itself on its
            // first call.
            MainMenuManager.PopUp.Confirmed += OnKickPopUpConfirmed;
        }

        private void OnKickPopUpConfirmed()
        {
            // Unsubscribed first, so confirming a later popup does not send this kick again.
            MainMenuManager.PopUp.Confirmed -= OnKickPopUpConfirmed;

            // A default member means no kick target was stored.
            if (m_HostID != m_MyID || m_CashedKickedMember.Equals(default(SteamLobby.LobbyMember))) return;

            // The kick is sent as a lobby chat command with the target's ID appended, not applied
            // locally.
            var msg = "/kick_" + m_CashedKickedMember.ID;
            var b = Encoding.UTF8.GetBytes(msg);
            SteamMatchmaking.SendLobbyChatMsg(m_LobbyID, b, b.Length);
        }

        private void OnWasKicked(CSteamID kickedUser)
        {
            if (kickedUser == m_MyID)
            {
                // BackAction runs first, including Lobby.Leave, and the popup telling the player
                // they were kicked opens afterwards.
                BackAction();
                MainMenuManager.ShowPopup("MainMenu:Multiplayer:Message:Kicked".T(), "Simple:OK".T(), null, false, null, null);
            }
        }

        public override void InvokeBackAction()
        {
            // Goes through TryToExit, so the host is asked to confirm closing the lobby instead of
            // leaving at once.
            TryToExit();
        }

        private void OnBack(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Up) return;

            TryToExit();
        }

        private void TryToExit()
        {
            // The host only opens a confirmation popup here; the exit itself happens in
            // OnHostLeft.
            if (m_MyID == m_HostID)
            {
                MainMenuManager.ShowPopup("PopupWindow:CloseLobby:Title".T(), "Simple:Confirm".T(), null, true, null, null);
                MainMenuManager.PopUp.Confirmed += OnExitConfirm;
            }
            else
            {
                BackAction();
            }
        }

        private void OnExitConfirm()
        {
            // Only the host sends the close-lobby command.
            if (m_MyID != m_HostID) return;

            MainMenuManager.PopUp.Confirmed -= OnExitConfirm;

            // The close is announced to every member as a chat command carrying the host's ID;
            // this handler neither leaves nor closes the screen.
            var msg = "/hostleft_" + m_MyID;
            var b = Encoding.UTF8.GetBytes(msg);
            SteamMatchmaking.SendLobbyChatMsg(m_LobbyID, b, b.Length);
        }

        private void OnHostLeft(CSteamID hostID)
        {
            // Every screen, host or guest, leaves through BackAction; only guests are told that
            // the host closed the lobby.
            BackAction();
            if (m_MyID != m_HostID)
                MainMenuManager.ShowPopup("PopupWindow:CloseLobbyHost".T(), "Simple:OK".T(), null, false, null, null);
        }
    }
}

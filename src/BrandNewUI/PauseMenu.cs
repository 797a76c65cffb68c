/*
 * Shows and hides an in-game pause overlay that pauses the network client, hides the other player
 * UI and blurs the camera while it is open. The IsActive setter is the single switch: it closes
 * any open sub-panel, calls SetActive, and Unity's OnEnable/OnDisable then register or unregister
 * the input mappings, rebuild or clear the player list and pause or resume the client. Three
 * private properties each swap one sub-panel (confirm dialog, server preferences, options) in
 * place of the main buttons and player list. Handlers on those panels are attached when a button
 * opens them and detached on cancel or confirm, with OnDisable detaching any left over. Submitting
 * a player row moves a row of per-player buttons (profile, mute, kick) just below it, and
 * m_LastSubmitedLine records which player those buttons act on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using NewNetMsg;

namespace BrandNewUI
{
    public class PauseMenu : SelectableRootPlayerUIBehaviour
    {
        /// <summary>
        /// Swapped onto a player row's settings icon by OnLineOutlineActiveChagned as that row's
        /// outline turns on or off.
        /// </summary>
        [SerializeField, Header("Data")]
        private Sprite m_SelectedSettingIcon;
        [SerializeField]
        private Sprite m_DefaultSettingIcon;
		
        [SerializeField, Header("Prefabs")]
        private PauseMenuPlayerLine m_PlayerLinePrefab;

        [SerializeField, Header("References")]
        private Text m_Title;
        [SerializeField]
        private NetManager m_NetManager;
        [SerializeField]
        private RectTransform m_PlayerLineRoot;
        [SerializeField]
        private KeyHint m_MainBackHint;
        [SerializeField]
        private ConfirmWidget m_ConfirmWidget;
        [SerializeField]
        private GameObject m_PlayerListRoot;
        [SerializeField]
        private ServerPrefsWidget m_ServerPrefs;
        [SerializeField]
        private OptionsPauseMenu m_Options;

        [SerializeField, Header("Main Buttons")]
        private GameObject m_MainButtonsRoot;
        [SerializeField]
        private CustomSelectable m_ContinueButton;
        [SerializeField]
        private CustomSelectable m_SkipTutorialButton;
        [SerializeField]
        private CustomSelectable m_OptionsButton;
        [SerializeField]
        private CustomSelectable m_InviteFriendButton;
        [SerializeField]
        private CustomSelectable m_SaveAndExitButton;
        [SerializeField] 
        private CustomSelectable m_ServerPrefsButton;

        [SerializeField, Header("PlayerLine Buttons")]
        private RectTransform m_PlayerLineButtonsRoot;
        [SerializeField]
        private OutlineSelectable m_ProfileButton;
        [SerializeField]
        private OutlineSelectable m_MuteButton;
        [SerializeField]
        private Text m_MuteButtonText;
        [SerializeField]
        private OutlineSelectable m_BanButton;

        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set
            {
                // Closing every sub-panel first means the menu always opens on its main page; the
                // options panel also gets ResetAllOptions.
                if (ConfirmWindowActive)
                {
                    ConfirmWindowActive = false;
                }

                if (ServerPrefsWindowActive)
                {
                    ServerPrefsWindowActive = false;
                }

                if (OptionActive)
                {
                    OptionActive = false;
                    m_Options.ResetAllOptions();
                }

                // When this changes the object's active state, Unity runs OnEnable or OnDisable at
                // this point, before the lines below.
                gameObject.SetActive(value);

                m_Title.gameObject.SetActive(true);
                m_Title.text = "Interface:PauseMenu".T();

                // Awake calls this setter with false before OnInit has run, so this guard keeps
                // that first call away from PlayerUIRoot.
                if (Initialized)
                {
                    PlayerUIRoot.HideAllUIForPauseMenu(value);
                    PlayerUIRoot.CameraMovement.BlurOptimized.enabled = value;
                }

                // Interactable follows visibility, so a hidden menu's buttons cannot be submitted.
                m_ContinueButton.Interactable = value;
                m_SkipTutorialButton.Interactable = value;
                m_OptionsButton.Interactable = value;
                m_InviteFriendButton.Interactable = value;
                m_SaveAndExitButton.Interactable = value;
                m_ServerPrefsButton.Interactable = value;
                
                m_ProfileButton.Interactable = value;
                m_MuteButton.Interactable = value;
                m_BanButton.Interactable = value;

                // Only a gamepad needs a starting selection; keyboard and mouse users open the
                // menu with nothing selected.
                if (value && MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    m_ContinueButton.Select();
            }
        }

        /// <summary>
        /// The confirm dialog replaces the back hint, main buttons, player list and title; the
        /// getter reads the dialog's own active flag, so the state lives in the scene object.
        /// </summary>
        private bool ConfirmWindowActive
        {
            get { return m_ConfirmWidget.gameObject.activeSelf; }
            set
            {
                m_ConfirmWidget.gameObject.SetActive(value);
                m_MainBackHint.gameObject.SetActive(!value);
                m_MainButtonsRoot.SetActive(!value);
                m_PlayerListRoot.gameObject.SetActive(!value);
                m_Title.gameObject.SetActive(!value);
            }
        }

        /// <summary>
        /// Unlike the confirm dialog, the title stays visible and switches to the server
        /// preferences heading; on close with a gamepad, focus returns to the button that opened
        /// the panel.
        /// </summary>
        private bool ServerPrefsWindowActive
        {
            get { return m_ServerPrefs.gameObject.activeSelf; }
            set
            {
                m_ServerPrefs.gameObject.SetActive(value);
                m_Title.gameObject.SetActive(true);
                m_Title.text = value ? "MainMenu:StartGame:NewGame:ServerPreferences".T() : "Interface:PauseMenu".T();
                
                m_MainBackHint.gameObject.SetActive(!value);
                m_MainButtonsRoot.SetActive(!value);
                m_PlayerListRoot.gameObject.SetActive(!value);
                
                if (!value && MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.Select(m_ServerPrefsButton, false);
            }
        }

        /// <summary>
        /// Same pattern as ServerPrefsWindowActive, for the options panel and its button.
        /// </summary>
        private bool OptionActive
        {
            get { return m_Options.gameObject.activeSelf; }
            set
            {
                m_Options.gameObject.SetActive(value);
                m_Title.gameObject.SetActive(true);
                m_Title.text = value ? "MainMenu:Menu:Options".T() : "Interface:PauseMenu".T();

                m_MainBackHint.gameObject.SetActive(!value);
                m_MainButtonsRoot.SetActive(!value);
                m_PlayerListRoot.gameObject.SetActive(!value);

                if (!value && MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.Select(m_OptionsButton, false);
            }
        }

        private bool PlayerLineButtonsActive
        {
            get { return m_PlayerLineButtonsRoot.gameObject.activeSelf; }
            set
            {
                m_PlayerLineButtonsRoot.gameObject.SetActive(value);

                // Also shows the settings icon of the last submitted row, so that icon is visible
                // only while its buttons are open.
                if (m_LastSubmitedLine != null)
                    m_LastSubmitedLine.SettingsIcon.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Rows in build order; OnLineSubmited uses a row's index in this list to place the
        /// per-player buttons.
        /// </summary>
        private readonly List<PauseMenuPlayerLine> m_PlayerLines = new List<PauseMenuPlayerLine>();

        /// <summary>
        /// m_MainMappings stays registered from OnInit to OnUninit, so Menu opens the closed menu;
        /// m_OpenMappings is registered only while the menu is enabled.
        /// </summary>
        private MappingSet m_MainMappings;
        private MappingSet m_OpenMappings;

        /// <summary>
        /// Set by OnLineSubmited; the profile, mute and kick handlers read it, so a row must be
        /// submitted before they are used.
        /// </summary>
        private PauseMenuPlayerLine m_LastSubmitedLine;

        private void Awake()
        {
            // Initialized is false here, so OnEnable/OnDisable return early and only visibility
            // and interactable flags change.
            IsActive = false;
        }

        /// <summary>
        /// Kept as fields so the same delegate instances passed to SubscribeToValue in OnEnable can
        /// be removed by UnsubscribeToValue in OnDisable.
        /// </summary>
        private Action<Vector2> m_EmptyValueDelegate = a => { };
        private Action<InputKeyActionType> m_EmptyDelegate = a => { };

        protected override void OnInit()
        {
            base.OnInit();

            m_MainBackHint.Init(MappingController);
            m_ConfirmWidget.Init(MappingController);
            m_ServerPrefs.Init(Player, m_NetManager, MappingController, Locator, m_ConfirmWidget);
            m_Options.Init(MappingController, m_ConfirmWidget, Root);

            // Back toggles only for keyboard through OnBackKeyboard; Menu toggles on key down from
            // any device.
            m_MainMappings = new MappingSet("PauseMenu_Main", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                { InputAction.Back, OnBackKeyboard },
                { InputAction.Menu, t =>
                    {
                        if (t == InputKeyActionType.Down)
                            TogglePauseMenu();
                    }
                }
            });

            // Every action except None first gets the no-op delegate, so while this set is
            // registered any action not overridden below does nothing.
            var actions = new Dictionary<InputAction, Action<InputKeyActionType>>();
            foreach (var action in (InputAction[])Enum.GetValues(typeof(InputAction)))
            {
                if ((InputAction.None) == action)
                    continue;
                actions.Add(action, m_EmptyDelegate);
            }

            // While open, Back and Menu close the menu from any device.
            actions[InputAction.Back] = OnBackAllDevices;
            actions[InputAction.Menu] = OnBackAllDevices;
			
            // Directional actions drive Root's navigation only on a gamepad; on other devices they
            // fall through to nothing.
            actions[InputAction.Up] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltUp(t);
            };
            actions[InputAction.Down] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltDown(t);
            };
            actions[InputAction.Right] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltRight(t);
            };
            actions[InputAction.Left] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltLeft(t);
            };

            // Drop and Use act as extra up/down navigation, and AltRight/AltLeft as right/left,
            // all gamepad only.
            actions[InputAction.Drop] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltUp(t);
            };
            actions[InputAction.Use] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltDown(t);
            };
            actions[InputAction.AltRight] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltRight(t);
            };
            actions[InputAction.AltLeft] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAltLeft(t);
            };

            // Accept submits the selected element through Root, gamepad only.
            actions[InputAction.Accept] = t =>
            {
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                    Root.OnAccept(t);
            };

            m_OpenMappings = new MappingSet("PauseMenu_Open", actions);

            MappingController.RegisterMapping(m_MainMappings);

            // Death and near-death states close the menu through OnStateChanged.
            Player.States.StateChanged += OnStateChanged;

            m_ContinueButton.Submited += OnContinueSubmited;
            m_SkipTutorialButton.Submited += OnSkipTutorialBtnSubmited;
            m_OptionsButton.Submited += OnOptionsBtnSubmited;
            m_InviteFriendButton.Submited += OnInviteFriendBtnSubmited;
            m_ServerPrefsButton.Submited += OnServerPrefsBtnSubmited;
            m_SaveAndExitButton.Submited += OnSaveAndExitBtnSubmited;
            m_ProfileButton.Submited += OnProfileBtnSubmited;
            m_MuteButton.Submited += OnMuteBtnSubmited;
            m_BanButton.Submited += OnKickBtnSubmited;


            Locator.Client.PlayerRemoved += OnPlayerRemoved;
            Locator.Client.PlayerConnected += OnPlayerConnected;

            LocalizationSystem.GetInstance().LanguageChangedEvent += OnLanguageChanged;
            OnLanguageChanged();

            // Server preferences are offered only to the host.
            m_ServerPrefsButton.gameObject.SetActive(UIOwnerIsHost);

            // If no quest has the id "Tutorial", the ?. yields null, which is not Completed, so
            // the skip button is shown.
            m_SkipTutorialButton.gameObject.SetActive(Player.QuestSystem.GetQuestById("Tutorial")?.QuestState != CompletionState.Completed);
        }

        /// <summary>
        /// Picks the title from which sub-panel is open, checking server preferences before
        /// options, so a language switch keeps the heading that matches the panel on screen.
        /// </summary>
        private void OnLanguageChanged()
        {
            if (ServerPrefsWindowActive)
                m_Title.text = "MainMenu:StartGame:NewGame:ServerPreferences".T();
            else if (OptionActive)
                m_Title.text = "MainMenu:Menu:Options".T();
            else
                m_Title.text = "Interface:PauseMenu".T();
        }

        /// <summary>
        /// Only the new state matters; entering NearDeathState or DeathState closes an open menu
        /// through the full IsActive path.
        /// </summary>
        private void OnStateChanged(PlayerStateController.State a, PlayerStateController.State newState)
        {
            if (newState is PlayerStateController.NearDeathState || 
                newState is PlayerStateController.DeathState)
            {
                if (IsActive)
                    IsActive = false;
            }
        }

        /// <summary>
        /// Undoes OnInit's subscriptions; m_OpenMappings and the value subscriptions are left to
        /// OnDisable.
        /// </summary>
        protected override void OnUninit()
        {
            base.OnUninit();

            LocalizationSystem.GetInstance().LanguageChangedEvent -= OnLanguageChanged;

            MappingController.UnregisterMapping(m_MainMappings);

            Player.States.StateChanged -= OnStateChanged;

            m_ContinueButton.Submited -= OnContinueSubmited;
            m_SkipTutorialButton.Submited -= OnSkipTutorialBtnSubmited;
            m_OptionsButton.Submited -= OnOptionsBtnSubmited;
            m_ServerPrefsButton.Submited -= OnServerPrefsBtnSubmited;
            m_InviteFriendButton.Submited -= OnInviteFriendBtnSubmited;
            m_SaveAndExitButton.Submited -= OnSaveAndExitBtnSubmited;
            m_ProfileButton.Submited -= OnProfileBtnSubmited;
            m_MuteButton.Submited -= OnMuteBtnSubmited;
            m_BanButton.Submited -= OnKickBtnSubmited;

            Locator.Client.PlayerRemoved -= OnPlayerRemoved;
            Locator.Client.PlayerConnected -= OnPlayerConnected;
        }

        /// <summary>
        /// Runs each time the initialised menu is shown: registers Root's mapping, hides the
        /// per-player buttons, rebuilds the player list and pauses the client.
        /// </summary>
        private void OnEnable()
        {
            if (!Initialized)
                return;

            Root.RegisterMapping();

            PlayerLineButtonsActive = false;
            PlayerUIRoot.Selector.ClearCursor();

            ClearPlayerLines();
            BuildPlayerLines();

            // Opening the menu while the tutorial is neither running nor finished closes the
            // skip-tutorial window and starts the tutorial.
            if (!Player.Tutorial.IsActive && !Player.Tutorial.Finished)
            {
                Player.Windows.SendCommand(new CloseWindowCmd {WindowType = WindowType.SkipTutorial});
                Player.Tutorial.StartTutorial();
            }
			
			// Checked again on every open because the tutorial quest can complete after OnInit.
			m_SkipTutorialButton.gameObject.SetActive(Player.QuestSystem.GetQuestById("Tutorial")?.QuestState != CompletionState.Completed);

            MappingController.RegisterMapping(m_OpenMappings);

            // No-op handlers for scroll, move and look values are subscribed for as long as the
            // menu is open.
            MappingController.SubscribeToValue(SubscribedValueType.Scroll, m_EmptyValueDelegate);
            MappingController.SubscribeToValue(SubscribedValueType.MoveDirection, m_EmptyValueDelegate);
            MappingController.SubscribeToValue(SubscribedValueType.LookingDirection, m_EmptyValueDelegate);

            Locator.Client.Pause(true);
        }

        /// <summary>
        /// Mirrors OnEnable and also resumes the client.
        /// </summary>
        private void OnDisable()
        {
            if (!Initialized)
                return;

            Root.UnregisterMapping();

            MappingController.UnregisterMapping(m_OpenMappings);

            MappingController.UnsubscribeToValue(SubscribedValueType.Scroll, m_EmptyValueDelegate);
            MappingController.UnsubscribeToValue(SubscribedValueType.MoveDirection, m_EmptyValueDelegate);
            MappingController.UnsubscribeToValue(SubscribedValueType.LookingDirection, m_EmptyValueDelegate);

            ClearPlayerLines();

            // IsActive closes sub-panels through the properties, not the cancel handlers, so
            // handlers attached when a panel opened may still be attached here; removing a
            // delegate that is not attached does nothing in C#.
            m_ConfirmWidget.Confirmed -= OnKickConfirmed;
            m_ConfirmWidget.Confirmed -= OnSaveAndExitConfirmed;
            m_ConfirmWidget.Confirmed -= OnSkipTutorialConfirmed;
            m_ConfirmWidget.Canceled -= OnConfirmWidgetCanceled;

            m_ServerPrefs.Canceled -= OnServerPrefsCanceled;

            m_Options.Canceled -= OnOptionsBack;

            Locator.Client.Pause(false);
        }

        protected override void OnUpdate()
        {
        }

        private void TogglePauseMenu()
        {
            IsActive = !IsActive;
        }

        /// <summary>
        /// Moving the selection onto any main button closes the per-player buttons; selecting
        /// anything else, such as those buttons themselves, leaves them open.
        /// </summary>
        protected override void WasSelected(CustomSelectable s)
        {
            if (s == null)
                return;

            if (s.Equals(m_ContinueButton) ||
                s.Equals(m_SkipTutorialButton) ||
                s.Equals(m_OptionsButton) ||
                s.Equals(m_InviteFriendButton) ||
                s.Equals(m_SaveAndExitButton) ||
                s.Equals(m_ServerPrefsButton))
            {
                PlayerLineButtonsActive = false;
            }
        }

        private void OnContinueSubmited(CustomSelectable a)
        {
            TogglePauseMenu();
        }

        /// <summary>
        /// Toggles the per-player buttons for the submitted row: if they already sit directly after
        /// it they are hidden, otherwise they are moved there.
        /// </summary>
        private void OnLineSubmited(CustomSelectable selectable)
        {
            var line = m_PlayerLines.FirstOrDefault(l => selectable.Equals(l.Selectable));
            var linePos = m_PlayerLines.IndexOf(line);

            m_LastSubmitedLine = line;

            // Example: submitting the second row gives linePos 1, so the buttons belong at sibling
            // index 2; if they are already active at index 2, this second submit hides them.
            if (m_PlayerLineButtonsRoot.gameObject.activeSelf && (m_PlayerLineButtonsRoot.GetSiblingIndex() == linePos + 1))
            {
                PlayerLineButtonsActive = false;
            }
            else
            {
                PlayerLineButtonsActive = true;

                // The mute label is set from the chat controller's local mute set before the
                // buttons appear.
                m_MuteButtonText.text = Locator.ChatController.LocalMuttedPlayers.Contains(m_LastSubmitedLine.PlayerInfo.PlayerId)
                    ? "Interface:PlayerList:UnMute".T()
                    : "Interface:PlayerList:HideMessages".T();

                m_PlayerLineButtonsRoot.SetSiblingIndex(linePos + 1);
                // Kick is shown only to the host and never on the local player's own row; mute is
                // hidden on the own row for everyone.
                m_BanButton.gameObject.SetActive(UIOwnerIsHost && line.PlayerInfo.PlayerUID != Player.UID);
                m_MuteButton.gameObject.SetActive(line.PlayerInfo.PlayerUID != Player.UID);
            }
        }

        /// <summary>
        /// Finds the row owning the selectable and swaps its settings icon sprite.
        /// </summary>
        private void OnLineOutlineActiveChagned(OutlineSelectable s, bool active)
        {
            m_PlayerLines.FirstOrDefault(l => l.Selectable.Equals(s)).SettingsIcon.sprite = active ? m_SelectedSettingIcon : m_DefaultSettingIcon;
        }

        /// <summary>
        /// Public entry that behaves like a Back key-down from any device.
        /// </summary>
        public void InvokeBack()
        {
            OnBackAllDevices(InputKeyActionType.Down);
        }

        /// <summary>
        /// Reacts only to key down, and only while the current device is the keyboard.
        /// </summary>
        private void OnBackKeyboard(InputKeyActionType type)
        {
            if (InputKeyActionType.Down != type)
                return;

            if (InputDeviceType.Keyboard == MappingController.CurrentInputDevice)
                TogglePauseMenu();
        }

        private void OnBackAllDevices(InputKeyActionType type)
        {
            if (InputKeyActionType.Down != type)
                return;

            TogglePauseMenu();
        }

        private void OnDeath()
        {
            IsActive = false;
        }

        /// <summary>
        /// Rebuilds the list only while visible in the hierarchy; a hidden menu gets a fresh list
        /// from OnEnable when next shown.
        /// </summary>
        private void OnPlayerRemoved(KeyValueStorage.UID a, CSteamID __)
        {
            if (gameObject.activeInHierarchy)
            {
                ClearPlayerLines();
                BuildPlayerLines();
            }
        }

        private void OnPlayerConnected(KeyValueStorage.UID a)
        {
            if (gameObject.activeInHierarchy)
            {
                ClearPlayerLines();
                BuildPlayerLines();
            }
        }

        /// <summary>
        /// Unsubscribes each row before destroying it; the list is emptied at once even though
        /// Unity destroys the objects later in the frame.
        /// </summary>
        private void ClearPlayerLines()
        {
            foreach (var row in m_PlayerLines)
            {
                row.Selectable.Submited -= OnLineSubmited;
                row.Selectable.OutlineActiveChagned -= OnLineOutlineActiveChagned;

                Destroy(row.gameObject);
            }

            m_PlayerLines.Clear();
        }

        /// <summary>
        /// Creates one row per player with a valid ClientId, initialises it and hooks its submit
        /// and outline events.
        /// </summary>
        private void BuildPlayerLines()
        {
            foreach (var player in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
            {
                if (player.ClientId.IsValid())
                {
                    var prefab = Instantiate(m_PlayerLinePrefab, m_PlayerLineRoot);

                    prefab.Init(Player, MappingController, Locator, PlayerUIRoot);

                    prefab.SetPlayer(player);
                    prefab.Selectable.Submited += OnLineSubmited;
                    prefab.Selectable.OutlineActiveChagned += OnLineOutlineActiveChagned;
                    m_PlayerLines.Add(prefab);
                }
            }
        }

        private void OnProfileBtnSubmited(CustomSelectable selectable)
        {
            // Does nothing when Steam is not initialised; otherwise opens the Steam overlay on the
            // last submitted player's profile, with the Steam id taken from that player's info and
            // the lobby id.
            if (!SteamManager.Initialized)
                return;

            var id = m_LastSubmitedLine.PlayerInfo.GetSteamID(m_NetManager.Client.LobbyID);
            SteamFriends.ActivateGameOverlayToUser("steamid", id);
        }

        /// <summary>
        /// Flips the last submitted player's membership in the local mute set, then refreshes the
        /// label from that set.
        /// </summary>
        private void OnMuteBtnSubmited(CustomSelectable selectable)
        {
            var mutedPID = m_LastSubmitedLine.PlayerInfo.PlayerId;
            if (Locator.ChatController.LocalMuttedPlayers.Contains(mutedPID))
                Locator.ChatController.LocalMuttedPlayers.Remove(mutedPID);
            else
                Locator.ChatController.LocalMuttedPlayers.Add(mutedPID);

            m_MuteButtonText.text = Locator.ChatController.LocalMuttedPlayers.Contains(m_LastSubmitedLine.PlayerInfo.PlayerId)
                ? "Interface:PlayerList:UnMute".T()
                : "Interface:PlayerList:HideMessages".T();
        }

        private void OnInviteFriendBtnSubmited(CustomSelectable selectable)
        {
            // Opens the Steam overlay invite dialog for the current lobby.
            SteamFriends.ActivateGameOverlayInviteDialog(m_NetManager.Client.LobbyID);
        }

        /// <summary>
        /// Records analytics, skips the tutorial, closes the dialog and detaches its handlers, then
        /// toggles the menu closed.
        /// </summary>
        private void OnSkipTutorialConfirmed()
        {
            MainAnalytic.TutorialSkippedFromMenu(Player);
            Player.NewTutorial.OnTutorialSkipped();
            OnConfirmWidgetCanceled();
            TogglePauseMenu();
        }

        private void OnSkipTutorialBtnSubmited(CustomSelectable a)
        {
            // All three confirm actions share one widget, so each opener attaches its own
            // Confirmed handler and OnConfirmWidgetCanceled removes all three, leaving only the
            // next opener's action attached.
            m_ConfirmWidget.SetData("Interface:SkipTutorial".T() + "?", m_SkipTutorialButton);
            ConfirmWindowActive = true;
            m_ConfirmWidget.Confirmed += OnSkipTutorialConfirmed;
            m_ConfirmWidget.Canceled += OnConfirmWidgetCanceled;
        }

        /// <summary>
        /// Closes the dialog first, then saves; the disconnect runs in the callback
        /// SaveStoreAndExit receives.
        /// </summary>
        private void OnSaveAndExitConfirmed()
        {
            OnConfirmWidgetCanceled();

            m_NetManager.SaveStoreAndExit(() => { m_NetManager.Disconnect(DisconnectReason.UserInput); });
        }

        private void OnSaveAndExitBtnSubmited(CustomSelectable a)
        {
            m_ConfirmWidget.SetData("PauseMenu:Quit".T() + "?", m_SaveAndExitButton);
            ConfirmWindowActive = true;
            m_ConfirmWidget.Confirmed += OnSaveAndExitConfirmed;
            m_ConfirmWidget.Canceled += OnConfirmWidgetCanceled;
        }

        /// <summary>
        /// Closes the dialog, then kicks the last submitted player only if this instance's host is
        /// active.
        /// </summary>
        private void OnKickConfirmed()
        {
            OnConfirmWidgetCanceled();

            if (m_NetManager.HostActive)
                m_NetManager.KickPlayer(m_LastSubmitedLine.PlayerInfo.ClientId);
        }

        private void OnKickBtnSubmited(CustomSelectable a)
        {
            // The localized kick title has its "[username]" placeholder filled with the last
            // submitted player's nickname.
            m_ConfirmWidget.SetData("PopupWindow:Kick:Title".T(new Dictionary<string, string>
            {
                {"[username]", m_LastSubmitedLine.PlayerInfo.PlayerId.ToNickname()}
            }) + "?", m_BanButton);
            ConfirmWindowActive = true;
            m_ConfirmWidget.Confirmed += OnKickConfirmed;
            m_ConfirmWidget.Canceled += OnConfirmWidgetCanceled;
        }

        /// <summary>
        /// Also used as cleanup after each confirm action: hides the dialog and detaches every
        /// Confirmed handler and itself.
        /// </summary>
        private void OnConfirmWidgetCanceled()
        {
            ConfirmWindowActive = false;
            m_ConfirmWidget.Confirmed -= OnKickConfirmed;
            m_ConfirmWidget.Confirmed -= OnSaveAndExitConfirmed;
            m_ConfirmWidget.Confirmed -= OnSkipTutorialConfirmed;
            m_ConfirmWidget.Canceled -= OnConfirmWidgetCanceled;
        }

        /// <summary>
        /// The Canceled handler is attached per open and removed by OnServerPrefsCanceled, so
        /// repeated opens do not stack handlers.
        /// </summary>
        private void OnServerPrefsBtnSubmited(CustomSelectable a)
        {
            ServerPrefsWindowActive = true;
            m_ServerPrefs.Canceled += OnServerPrefsCanceled;
        }

        private void OnServerPrefsCanceled()
        {
            ServerPrefsWindowActive = false;
            m_ServerPrefs.Canceled -= OnServerPrefsCanceled;
        }

        /// <summary>
        /// Same per-open attach and detach pattern as the server preferences panel.
        /// </summary>
        private void OnOptionsBtnSubmited(CustomSelectable a)
        {
            OptionActive = true;
            m_Options.Canceled += OnOptionsBack;
        }

        private void OnOptionsBack()
        {
            OptionActive = false;
            m_Options.Canceled -= OnOptionsBack;
        }
    }
}

/*
 * Drives the menu screen for hosting a game, either a new one or one resumed from a save.
 * ClearData or SetSaveData fills the form and decides which path the start action takes: with no
 * save held it creates a lobby, otherwise it loads the save. Property setters keep the sprites,
 * the start button label and the password masking in step with the stored selection. A connection
 * check polled from Update disables the non-private visibility options and forces Private while
 * Steam is unavailable. Init must run before the screen is first enabled, because it builds the
 * pad quick-start mapping set that OnEnable registers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI 
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(CustomSelectableRoot))]
    public class CreateGame : MainMenuUIBehaviour 
	{
        [SerializeField]
        private Text m_Header;

        [SerializeField, Header("Inputs")]
        private EditableSelectable m_ServerNameInput;
        [SerializeField]
        private EditableSelectable m_ServerPasswordInput;
        [SerializeField]
        private Image m_EyeImage;
        [SerializeField]
        private Sprite m_EyeDefaultSprite;
        [SerializeField]
        private Sprite m_EyeSelectedSprite;

        [Header("Modes")]
        [SerializeField]
        private OutlineSelectable m_NormalModeSelectable;
        [SerializeField]
        private OutlineSelectable m_ExtremeModeSelectable;
        [SerializeField]
        private Image m_NormalModeImage;
        [SerializeField]
        private Image m_ExtremeModeImage;
        [SerializeField]
        private Sprite m_NormalModeDefaultSprite;
        [SerializeField]
        private Sprite m_ExtremeModeDefaultSprite;
        [SerializeField]
        private Sprite m_NormalModeSelectedSprite;
        [SerializeField]
        private Sprite m_ExtremeModeSelectedSprite;

        [Header("Server Availability")]
        [SerializeField]
        private OutlineSelectable m_PrivateSelectable;
        [SerializeField]
        private OutlineSelectable m_FriendsSelectable;
        [SerializeField]
        private OutlineSelectable m_PublicSelectable;
        [SerializeField]
        private Image m_PrivateImage;
        [SerializeField]
        private Image m_FriendsImage;
        [SerializeField]
        private Image m_PublicImage;
        [SerializeField]
        private Sprite m_PrivateDefaultSprite;
        [SerializeField]
        private Sprite m_FriendsDefaultSprite;
        [SerializeField]
        private Sprite m_PublicDefaultSprite;
        [SerializeField]
        private Sprite m_PrivateSelectedSprite;
        [SerializeField]
        private Sprite m_FriendsSelectedSprite;
        [SerializeField]
        private Sprite m_PublicSelectedSprite;

        [SerializeField, Header("Save Information")]
        private GameObject m_SaveInfoRoot;
        [SerializeField]
        private Text m_SaveNameText;
        [SerializeField]
        private Text m_SaveTimeText;
        [SerializeField]
        private Text m_SaveProgressText;

        [SerializeField, Header("Connection")]
        private GameObject m_NetworkConnectionErrorMessage;

        [SerializeField, Header("Friendly Fire")]
        private Toggle m_FFToggle;

        [Header("Buttons")]
        [SerializeField]
        private CustomSelectable m_StartButton;
		/// <summary>
		/// Not serialized; StartButtonText fills it on first use from the start button's children
		/// and reuses it afterwards.
		/// </summary>
		private Text m_StartButtonText;
        [SerializeField]
        private KeyHint m_BackHint;
        [SerializeField]
        private KeyHint m_PadStartHint;

        private GameMode m_SelectedGameMode;
        private ServerVisibility m_SelectedVisibility;
        private bool m_ShowPassword;
        private bool m_HasConnection;

        /// <summary>
        /// Seed for a new world, regenerated by each ClearData call and passed only to the online
        /// CreateLobby call.
        /// </summary>
        private string m_Seed;
        private PeriodicUpdater m_ConnectionChecker;

        /// <summary>
        /// Null while creating a new game; SetSaveData sets it, and a non-null value makes
        /// CreateLobbyOrLoadGame load the save instead of creating a lobby.
        /// </summary>
        private KeyValueStorage.KVSSaveInfo m_CurrentSave;

        private MappingSet m_PadQuickStartMappings;

        private Text StartButtonText => m_StartButtonText ?? (m_StartButtonText = m_StartButton.GetComponentInChildren<Text>());

        private GameMode SelectedGameMode 
		{
            get => m_SelectedGameMode;
            set 
			{
                m_SelectedGameMode = value;
				// The normal-mode image counts as selected for GameMode.EZ and the extreme-mode
				// image for GameMode.Norm, which matches what OnNormalModeSubmited and
				// OnExtremeModeSubmited assign.
				m_NormalModeImage.sprite = value == GameMode.EZ ? m_NormalModeSelectedSprite : m_NormalModeDefaultSprite;
                m_ExtremeModeImage.sprite = value == GameMode.Norm ? m_ExtremeModeSelectedSprite : m_ExtremeModeDefaultSprite;
			}
        }
        private ServerVisibility SelectedVisibility 
		{
            get => m_SelectedVisibility;
            set 
			{
                m_SelectedVisibility = value;
				m_PrivateImage.sprite = value == ServerVisibility.Private ? m_PrivateSelectedSprite : m_PrivateDefaultSprite;
                m_FriendsImage.sprite = value == ServerVisibility.Friends ? m_FriendsSelectedSprite : m_FriendsDefaultSprite;
                m_PublicImage.sprite = value == ServerVisibility.Public ? m_PublicSelectedSprite : m_PublicDefaultSprite;	
				// Private starts the game directly and any other visibility creates a lobby, so
				// the label follows the visibility; the localized text is uppercased.
				StartButtonText.text = (m_SelectedVisibility == ServerVisibility.Private ? "MainMenu:Menu:StartGame" : "MainMenu:StartGame:CreateLobby").T().ToUpper();
			}
        }
        private bool ShowPassword 
		{
            get => m_ShowPassword;
            set 
			{
                m_ShowPassword = value;
                m_EyeImage.sprite = value ? m_EyeSelectedSprite : m_EyeDefaultSprite;
                // Password content type masks the typed characters, and Standard shows them as
                // plain text.
                m_ServerPasswordInput.ContentType = value ? InputField.ContentType.Standard : InputField.ContentType.Password;
            }
        }
        private bool HasConnection 
		{
            get => m_HasConnection;
            set 
			{
                m_HasConnection = value;
                // The error message is visible exactly when there is no connection.
                m_NetworkConnectionErrorMessage.SetActive(!value);
                m_FriendsSelectable.Interactable = value;
                m_PublicSelectable.Interactable = value;

                // This runs on every check while offline, so a Friends or Public choice, including
                // one restored from a save, is replaced by Private. Regaining the connection does
                // not restore the earlier choice.
                if (!value) 
				{
					SelectedVisibility = ServerVisibility.Private;
				}
            }
        }

        protected override void OnEnable() 
		{
			base.OnEnable();

            // The button is turned back on here because OnCreateLobbySubmited disables it on
            // submit.
            m_StartButton.Interactable = true;

			Root.MappingController.RegisterMapping(m_PadQuickStartMappings);
        }

        public void ClearData() 
		{
            // Random.Range with int bounds excludes the upper bound, so the seed is any int from
            // int.MinValue to int.MaxValue - 1, written as decimal text such as "-1843027611".
            m_Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
            m_Header.text = "MainMenu:StartGame:NewGame".T();

            SelectedVisibility = ServerVisibility.Private;
            SelectedGameMode = GameMode.EZ;

            m_FFToggle.SetState(true);

            ShowPassword = false;
            m_ServerNameInput.Text = "The Wild Eight Server";
            m_ServerPasswordInput.Text = string.Empty;

            // Hiding the save panel and dropping the held save switches the start action back to
            // creating a lobby.
            m_SaveInfoRoot.SetActive(false);
            m_CurrentSave = null;

            // The mode options are unlocked again because SetSaveData locks them for a loaded
            // save.
            m_NormalModeSelectable.Interactable = true;
            m_ExtremeModeSelectable.Interactable = true;
        }

        protected override void OnDisable() 
		{
            base.OnDisable();
			// Unregisters the same set that OnEnable registered, so the pad shortcut only works
			// while this screen is enabled.
			Root.MappingController.UnregisterMapping(m_PadQuickStartMappings);
        }

        public override void Init(MainMenuManager mainMenuManager, System.Action<MenuStateCode> changeStateAction, System.Action backAction) 
		{
            base.Init(mainMenuManager, changeStateAction, backAction);

			m_BackHint.Init(Root.MappingController);
			m_PadStartHint.Init(Root.MappingController);
			m_ServerNameInput.Init(Root.MappingController);
			m_ServerPasswordInput.Init(Root.MappingController);
			
            // The && short-circuits, so BLoggedOn is only queried after SteamManager reports it is
            // initialized. Each periodic check sends its result through the HasConnection setter.
            m_ConnectionChecker = new PeriodicUpdater(() => HasConnection = SteamManager.Initialized && Steamworks.SteamUser.BLoggedOn(), 3f);

			m_StartButton.Submited += OnCreateLobbySubmited;
            m_NormalModeSelectable.Submited += OnNormalModeSubmited;
            m_ExtremeModeSelectable.Submited += OnExtremeModeSubmited;
            m_PrivateSelectable.Submited += OnSoloSubmited;
            m_FriendsSelectable.Submited += OnFriendsSubmited;
            m_PublicSelectable.Submited += OnPublicSubmited;

			// Maps the pad Menu action to a quick start. The set is built once here, then
			// registered and unregistered by OnEnable and OnDisable.
			m_PadQuickStartMappings = new MappingSet("PadQuickStart", new Dictionary<InputAction, System.Action<InputKeyActionType>>() 
			{
                { InputAction.Menu, OnQuickStart }
			});
        }

		private void Update() 
		{
            // The connection check only advances while this component is enabled and receiving
            // Update calls.
            m_ConnectionChecker.Update();
        }

		private void OnDestroy()
		{
            // Removes exactly the handlers that Init added.
            m_StartButton.Submited -= OnCreateLobbySubmited;
            m_NormalModeSelectable.Submited -= OnNormalModeSubmited;
            m_ExtremeModeSelectable.Submited -= OnExtremeModeSubmited;
            m_PrivateSelectable.Submited -= OnSoloSubmited;
            m_FriendsSelectable.Submited -= OnFriendsSubmited;
            m_PublicSelectable.Submited -= OnPublicSubmited;
        }

        public void ShowPasswordToggle() 
		{
            ShowPassword = !ShowPassword;
        }

        void OnExtremeModeSubmited(CustomSelectable a) 
		{
            SelectedGameMode = GameMode.Norm;
        }

        void OnNormalModeSubmited(CustomSelectable a) 
		{
            SelectedGameMode = GameMode.EZ;
        }

        void OnSoloSubmited(CustomSelectable a) 
		{
            SelectedVisibility = ServerVisibility.Private;
        }

        void OnFriendsSubmited(CustomSelectable a) 
		{
            SelectedVisibility = ServerVisibility.Friends;
        }

        void OnPublicSubmited(CustomSelectable a) 
		{
            SelectedVisibility = ServerVisibility.Public; 
        }

        void OnCreateLobbySubmited(CustomSelectable a) 
		{
            // Disabled before the request so that repeated submits cannot start it twice; OnEnable
            // turns the button back on.
            m_StartButton.Interactable = false;
            CreateLobbyOrLoadGame();
		}

        void OnQuickStart(InputKeyActionType type) 
		{
            // Other action types are ignored, so one press triggers only once. Unlike the button
            // path, this leaves the start button interactable.
            if(type != InputKeyActionType.Down) 
				return;
			
            CreateLobbyOrLoadGame();
        }

        void CreateLobbyOrLoadGame() 
		{
            if(m_CurrentSave == null) 
				CreateLobby();
            else
				LoadGame();
        }

        public void SetSaveData(KeyValueStorage.KVSSaveInfo saveInfo) 
		{
            m_CurrentSave = saveInfo;

            m_Header.text = "MainMenu:StartGame:LoadGame".T();

            m_ServerNameInput.Text = saveInfo.ServerName;
            m_ServerPasswordInput.Text = saveInfo.ServerPassword;
            SelectedGameMode = saveInfo.GameMode;
            SelectedVisibility = saveInfo.ServerVisibility;

            m_FFToggle.SetState(saveInfo.FriendlyFire);

            // The game mode of a loaded save stays fixed; LoadGame takes the mode from the save,
            // not from SelectedGameMode.
            m_NormalModeSelectable.Interactable = false;
            m_ExtremeModeSelectable.Interactable = false;

            m_SaveInfoRoot.SetActive(true);
            m_SaveNameText.text = saveInfo.ServerName;
            m_SaveTimeText.text = saveInfo.LastWriteTime.ToString();
            // For example, a Progress of 40 is shown as "40%".
            m_SaveProgressText.text = $"{saveInfo.Progress}%";
        }

        void LoadGame()
        {
            System.Action<Steamworks.EResult> action;
            // Both callbacks ignore any result other than OK. A Private game starts hosting at
            // once, and other visibilities open the lobby screen.
            if(SelectedVisibility == ServerVisibility.Private) 
			{
                action = res => 
				{
                    if(res == Steamworks.EResult.k_EResultOK) 
                        MainMenuManager.StartHostMM();
				};
            }
            else 
			{
                action = res => 
				{
                    if(res == Steamworks.EResult.k_EResultOK) 
                        ChangeStateAction(MenuStateCode.Lobby);
				};
            }

            // Name, password, visibility and friendly fire come from the form. ID, mode, seed,
            // characters, write time, player, path and progress come from the held save. The
            // region is always NA.
            var info = new KeyValueStorage.KVSSaveInfo(m_CurrentSave.GameID, m_ServerNameInput.Text, m_ServerPasswordInput.Text, RegionMM.NA, SelectedVisibility,
                m_CurrentSave.GameMode, m_FFToggle.IsOn, m_CurrentSave.Seed, m_CurrentSave.SelectedCharacters, m_CurrentSave.LastWriteTime, m_CurrentSave.PlayerID,
                m_CurrentSave.FilePath, m_CurrentSave.Progress);

            // Online saves go through a lobby on TransportUtility.Port. Offline saves host directly with the
            // player name "Player".
            if (HasConnection) 
                MainMenuManager.CreateLoadLobby(info, Transport.TransportUtility.Port, action);
            else 
			{
                var config = new NetManager.HostLoadConfig(info, new Transport.DirectServerDirections(), "Player");
                MainMenuManager.TriggerOnStartGameEvent(config);
            }
        }

        void CreateLobby() 
		{
            System.Action<Steamworks.EResult> action;
            // The online path passes every form choice, the seed and the transport port to
            // MainMenuManager.CreateLobby, and the callback runs when the lobby request completes.
            if(HasConnection) 
			{ 
				if(SelectedVisibility == ServerVisibility.Private) 
				{
                    action = res => 
					{
                        if(res == Steamworks.EResult.k_EResultOK) 
                            MainMenuManager.StartHostMM();
					};
                }
                else 
				{
                    action = res => 
					{
                        if (res == Steamworks.EResult.k_EResultOK)
                            ChangeStateAction(MenuStateCode.Lobby);
					};
                }

                MainMenuManager.CreateLobby(m_ServerNameInput.Text, m_ServerPasswordInput.Text, RegionMM.NA, SelectedVisibility, SelectedGameMode, 
					m_FFToggle.IsOn, Transport.TransportUtility.Port, m_Seed, action);
            }
            else 
			{
                // An offline new game ignores the form's visibility, mode and friendly fire
                // choices and the seed. It passes Private, EZ, friendly fire on, 0 and an empty
                // character map; only the name and password come from the form.
                var info = new KeyValueStorage.KVSGameInfo(m_ServerNameInput.Text, m_ServerPasswordInput.Text, RegionMM.NA, ServerVisibility.Private, GameMode.EZ,
					true, 0, new Dictionary<Transport.PlayerId, CharacterSelectedInfo>());

                var config = new NetManager.HostNewConfig(new Transport.DirectServerDirections(), "Player", info);
                MainMenuManager.TriggerOnStartGameEvent(config);
            }
        }
	}
}

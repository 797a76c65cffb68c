/*
 * Main landing screen of the menu. Its buttons ask MainMenuUI for another state, raise
 * OnCreditsClick, quit, open configured web pages, or swap the lower area between the language and
 * social controls and a news panel with its own input mappings. Language choice goes through
 * LocalizationSystem and comes back through its change event, which refreshes the flag and version
 * text. Half a second after Start it checks for old-format saves. If any exist, a popup offers to
 * convert them on a separate coroutine host behind the loading screen, or to delete them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    [RequireComponent(typeof(CustomSelectableRoot)), DisallowMultipleComponent]
    public class MainScreen : MainMenuUIBehaviour
    {
        #region Serialize Fields
        [SerializeField, Header("Main Buttons")]
        private CustomSelectable m_StartGameButton;
        [SerializeField]
        private CustomSelectable m_SettingButton;
        [SerializeField]
        private CustomSelectable m_CreditsButton;
        [SerializeField]
        private CustomSelectable m_QuitButton;
        [SerializeField, Header("Social Media Buttons")]
        private CustomSelectable m_DiscordButton;
        [SerializeField]
        private CustomSelectable m_Facebook;
        [SerializeField]
        private CustomSelectable m_SteamButton;
        /// <summary>
        /// Opened by GoToSite, which ignores values that are not absolute URIs, so an empty field
        /// only logs an error.
        /// </summary>
        [SerializeField]
        private string DiscordURL;
        [SerializeField]
        private string FaceboolURL;
        [SerializeField]
        private string SteamURL;

        [SerializeField, Header("Version")]
        private Text m_VersionText;
        [SerializeField]
        private CustomSelectable m_VersionButton;
        [SerializeField]
        private RectTransform m_News;
        [SerializeField]
        private KeyHint m_BackHint;

        [SerializeField, Header("Language")]
        private GameObject m_LanguageRoot;
        [SerializeField]
        private GameObject m_LanguageDropDownMenu;
        [SerializeField]
        private Image m_MainFlagImage;
        [SerializeField]
        private CustomSelectable m_LanguageSelectable;
        /// <summary>
        /// Order must match LocalizationSystem language indices, because langI picks both the flag
        /// shown and the line marked as selected.
        /// </summary>
        [SerializeField]
        private LanguageMenuLine[] m_LanguageLines;

        [SerializeField, Header("Save Converter Data")]
        private TextAsset m_GlobalQuestsXML;
        [SerializeField]
        private TextAsset m_LocalQuestsXML;
        [SerializeField]
        private PrefabStorage m_PrefabStorage;
        #endregion

        #region Fields
        /// <summary>
        /// Active only while the news panel is open: Back closes the panel, and a LeftAction press
        /// outside it closes it as well.
        /// </summary>
        private MappingSet m_NewsMappings;
        /// <summary>
        /// Binds Back to a handler that does nothing; registered whenever this screen is enabled
        /// and removed when it is disabled.
        /// </summary>
        private MappingSet m_EmptyBackMappings;
        #endregion

        #region Events
        public event Action OnCreditsClick = () => { };
        #endregion

        #region Unity methods
        /// <summary>
        /// Base Init runs first, so Root, MainMenuManager and the callbacks are set before they are
        /// used below. Every subscription made here is undone in OnDestroy.
        /// </summary>
        public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            base.Init(mainMenuManager, changeStateAction, backAction);
            m_BackHint.Init(Root.MappingController);
            m_News.GetComponent<News>().Init(Root.MappingController);

            m_NewsMappings = new MappingSet("MainScreen_News", new Dictionary<InputAction, Action<InputKeyActionType>>()
            {
                {InputAction.Back, OnNewsBack },
                {InputAction.LeftAction, OnNewsLeftAction }
            });
            m_EmptyBackMappings = new MappingSet("MainScreen_EmptyBack", new Dictionary<InputAction, Action<InputKeyActionType>>()
            {
                { InputAction.Back, _ => {} },
            });

            m_StartGameButton.Submited += OnStartSubmited;
            m_SettingButton.Submited += OnSettingsSubmited;
            m_CreditsButton.Submited += OnCreditsSubmited;
            m_QuitButton.Submited += OnQuitSubmited;
            m_DiscordButton.Submited += OnDiscordSubmited;
            m_Facebook.Submited += OnFacebookSubmited;
            m_SteamButton.Submited += OnSteamSubmited;
            m_VersionButton.Submited += OnVersionSubmited;
            m_LanguageSelectable.Submited += OnLanguageSubmited;
            LocalizationSystem.GetInstance().LanguageChangedEvent += OnLanguageChanged;
            foreach (var line in m_LanguageLines)
            {
                line.Submited += OnLanguageLineSubmited;
            }

            // Called once directly, so the flag and version text are filled before any language
            // change happens.
            OnLanguageChanged();

            // When the object is already active, OnEnable has passed, so the empty Back mapping is
            // registered here instead.
            if (gameObject.activeSelf)
            {
                Root.MappingController.RegisterMapping(m_EmptyBackMappings);
            }
        }

        /// <summary>
        /// Removing the LocalizationSystem subscription keeps the singleton's event from calling
        /// into this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            m_StartGameButton.Submited -= OnStartSubmited;
            m_SettingButton.Submited -= OnSettingsSubmited;
            m_CreditsButton.Submited -= OnCreditsSubmited;
            m_QuitButton.Submited -= OnQuitSubmited;
            m_DiscordButton.Submited -= OnDiscordSubmited;
            m_Facebook.Submited -= OnFacebookSubmited;
            m_SteamButton.Submited -= OnSteamSubmited;
            m_VersionButton.Submited -= OnVersionSubmited;
            m_LanguageSelectable.Submited -= OnLanguageSubmited;
            LocalizationSystem.GetInstance().LanguageChangedEvent -= OnLanguageChanged;
            foreach (var line in m_LanguageLines)
            {
                line.Submited -= OnLanguageLineSubmited;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (Root.MappingController != null)
            {
                Root.MappingController.RegisterMapping(m_EmptyBackMappings);
            }
        }

        private void Start()
        {
            StartCoroutine(WaitForInit());
        }

        /// <summary>
        /// Both popup handlers unsubscribe from both events, so only the first answer is acted on.
        /// </summary>
        private void OnConvertSavesPopUpConfirmed()
        {
            MainMenuManager.PopUp.Confirmed -= OnConvertSavesPopUpConfirmed;
            MainMenuManager.PopUp.Canceled -= OnCancelPopUp;
            // Hosted on JobMaker.jobMaker because Unity cannot run a coroutine on an inactive
            // GameObject, and this screen need not be active while the popup or the loading screen
            // is shown.
            JobMaker.jobMaker.StartCoroutine(ConvertSaves());
        }

        private void OnCancelPopUp()
        {
            MainMenuManager.PopUp.Canceled -= OnCancelPopUp;
            MainMenuManager.PopUp.Confirmed -= OnConvertSavesPopUpConfirmed;

            // Declining deletes the old saves instead of converting them.
            var saveLoad = new KeyValueStorage.KVSSaveLoad();
            saveLoad.DeleteOldSaves();
        }

        private IEnumerator WaitForInit()
        {
            // Waits half a second of scaled game time before checking for old saves.
            yield return new WaitForSeconds(0.5f);

            var saveLoad = new KeyValueStorage.KVSSaveLoad();
            if (saveLoad.OldSavesCount > 0)
            {
                // The popup is shown before the handlers are added. If showing it disables this
                // screen, OnDisable removes these handlers, so subscribing afterwards keeps them
                // in place.
                MainMenuManager.ShowPopup(
                    "MainMenu:ConvertOldSaves:Title".T(),
                    "MainMenu:ConvertOldSaves:Positive".T(),
                    "MainMenu:LoadGame:Delete".T());
                MainMenuManager.PopUp.Confirmed += OnConvertSavesPopUpConfirmed;
                MainMenuManager.PopUp.Canceled += OnCancelPopUp;
            }
        }

        private IEnumerator ConvertSaves()
        {
            // Checked once per frame; if Steam never initialises, the conversion never starts and
            // the loading screen is not shown.
            while (!SteamManager.Initialized)
            {
                yield return null;
            }

            MainMenuManager.ShowLoading();
            MainMenuManager.Loading.SetText("MainMenu:ConvertOldSaves:Process".T());
            // One frame passes so the loading text can be drawn before the conversion runs in a
            // single call.
            yield return null;

            PrefabStorage.instance = m_PrefabStorage;
            var saveLoad = new KeyValueStorage.KVSSaveLoad();
            saveLoad.ConvertOldSaves(m_GlobalQuestsXML, m_LocalQuestsXML);

            // Leaves the loading screen once ConvertOldSaves has returned.
            MainMenuManager.CancelLoading();
        }

        /// <summary>
        /// Resets the screen on the way out. An open news panel is closed through OnNewsBack, which
        /// also drops its mappings, and an open language list is closed by submitting its toggle
        /// once. Removing popup handlers that were never subscribed has no effect.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (Root.MappingController != null)
            {
                Root.MappingController.UnregisterMapping(m_EmptyBackMappings);
                if (m_News.gameObject.activeSelf)
                {
                    OnNewsBack(InputKeyActionType.Down);
                }
                if (m_LanguageDropDownMenu.activeSelf)
                {
                    m_LanguageSelectable.Submit();
                }
                MainMenuManager.PopUp.Confirmed -= OnConvertSavesPopUpConfirmed;
                MainMenuManager.PopUp.Canceled -= OnCancelPopUp;
            }
        }

        private void OnNewsLeftAction(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down) return;
            // Only a press whose mouse position falls outside the news rectangle closes the panel;
            // presses inside it are ignored here.
            if (!RectTransformUtility.RectangleContainsScreenPoint(m_News, Input.mousePosition))
            {
                OnNewsBack(type);
            }
        }
        #endregion

        #region Methods
        private void OnStartSubmited(CustomSelectable a)
        {
            ChangeStateAction(MenuStateCode.StartGame);
        }

        private void OnSettingsSubmited(CustomSelectable a)
        {
            ChangeStateAction(MenuStateCode.Options);
        }

        private void OnCreditsSubmited(CustomSelectable a)
        {
            OnCreditsClick();
        }

        private void OnQuitSubmited(CustomSelectable a)
        {
            Application.Quit();
        }

        private void OnDiscordSubmited(CustomSelectable a)
        {
            GoToSite(DiscordURL);
        }
        private void OnFacebookSubmited(CustomSelectable a)
        {
            GoToSite(FaceboolURL);
        }
        private void OnSteamSubmited(CustomSelectable a)
        {
            GoToSite(SteamURL);
        }
        /// <summary>
        /// Swaps the lower area to the news panel and hides the version, language and social
        /// controls. OnNewsBack reverses each step here except closing the language list.
        /// </summary>
        private void OnVersionSubmited(CustomSelectable a)
        {
            m_News.gameObject.SetActive(true);
            m_LanguageRoot.SetActive(false);
            m_VersionButton.gameObject.SetActive(false);
            m_DiscordButton.gameObject.SetActive(false);
            m_Facebook.gameObject.SetActive(false);
            m_SteamButton.gameObject.SetActive(false);
            Root.MappingController.RegisterMapping(m_NewsMappings);
            m_LanguageDropDownMenu.SetActive(false);
        }

        private void OnLanguageSubmited(CustomSelectable a)
        {
            // Toggle: submitting while the list is open closes it, which OnDisable relies on.
            m_LanguageDropDownMenu.SetActive(!m_LanguageDropDownMenu.activeSelf);
            if (m_LanguageDropDownMenu.activeSelf)
            {
                // Marks only the line whose index equals the current language index. For example,
                // with langI 2, only the third line shows its mark.
                for (int i = 0; i < m_LanguageLines.Length; i++)
                {
                    m_LanguageLines[i].SelectedMark.enabled = i == LocalizationSystem.GetInstance().langI;
                }
                if (Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                {
                    // With a gamepad, focus goes to the first line regardless of which language is
                    // current.
                    m_LanguageLines[0].Select();
                }
            }
        }
        private void OnLanguageLineSubmited(CustomSelectable selectable)
        {
            // Init subscribes this handler only to m_LanguageLines entries, so the cast receives a
            // LanguageMenuLine.
            var line = selectable as LanguageMenuLine;
            LocalizationSystem.GetInstance().ChangeLanguage(line.LanguageID);
            m_LanguageDropDownMenu.SetActive(false);
        }

        private void OnLanguageChanged()
        {
            m_MainFlagImage.sprite = m_LanguageLines[LocalizationSystem.GetInstance().langI].FlagIcon.sprite;
            // Example: a translated label of 'Version' and an Application.version of '1.0' give
            // 'VERSION 1.0'.
            m_VersionText.text = "MainMenu:LoadGame:Version".T().ToUpper() + " " + Application.version;
        }

        /// <summary>
        /// Public entry that acts like a Back press on the news panel.
        /// </summary>
        public void InvokeNewsBack()
        {
            OnNewsBack(InputKeyActionType.Down);
        }

        private void OnNewsBack(InputKeyActionType type)
        {
            // Releases are ignored, so one press closes the panel once.
            if (type != InputKeyActionType.Down) return;
            m_News.gameObject.SetActive(false);
            m_LanguageRoot.SetActive(true);
            m_VersionButton.gameObject.SetActive(true);
            m_DiscordButton.gameObject.SetActive(true);
            m_Facebook.gameObject.SetActive(true);
            m_SteamButton.gameObject.SetActive(true);
            Root.MappingController.UnregisterMapping(m_NewsMappings);
        }

        private void GoToSite(string url)
        {
            // Rejects empty, relative or malformed strings before anything is launched.
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                Debug.LogError("Invalid URL. Unfortunately, some zalupa causes. ");
                return;
            }

            // Hands the URL to the operating system, which opens it with its default handler.
            System.Diagnostics.Process.Start(url);
        }
        #endregion
    }
}

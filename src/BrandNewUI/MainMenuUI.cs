/*
 * Drives the main menu as a stack of screens. Each MenuStateCode is paired with Enter and Exit
 * actions that show or hide one panel. A stack records the path taken, so Back can return to the
 * previous screen. Awake builds the state list and seeds the stack. Start hands the shared
 * MappingController to every selectable root below this object. It then gives each
 * MainMenuUIBehaviour the manager plus the ChangeState and Back callbacks, and these callbacks are
 * how panels move the menu. The public Show methods and CancelLoading are thin wrappers over the
 * same two transitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
    /// <summary>
    /// Enumeration yields the registered MenuState entries in the order Awake added them; it does
    /// not reflect the stack or the screen currently shown.
    /// </summary>
    public class MainMenuUI : MonoBehaviour, IEnumerable<MenuState>
    {
        #region Serialize Fields
        [SerializeField]
        [Header("Managers")]
        private MainMenuManager m_Manager;
        [SerializeField]
        private MappingController m_MappingController;
        [SerializeField]
        [Header("States")]
        private MainScreen m_MainScreen;
        [SerializeField]
        private StartGameMenu m_StartGameMenu;
        [SerializeField]
        private ServerBrowser m_ServerBrowserMenu;
        [SerializeField]
        private SaveBrowser m_SaveBrowser;
        [SerializeField]
        private CreateGame m_CreateGame;
        [SerializeField]
        private Loading m_Loading;
        [SerializeField]
        private OptionsMainMenu m_Options;
        [SerializeField]
        private MainMenuPopUpWindow m_PopUp;
        [SerializeField]
        private JoinFriends m_JoinFriends;
        [SerializeField]
        private Lobby m_Lobby;
        [SerializeField]
        private QuickJoin m_QuickJoin;
        [SerializeField]
        private SaveSelectorMenu m_SaveSelectorMenu;
        #endregion

        #region Fields
        /// <summary>
        /// History of entered codes; the top is the visible screen. Awake seeds it with None, which
        /// matches no registered state, so the first ChangeState finds nothing to exit.
        /// </summary>
        private Stack<MenuStateCode> m_StatesStack = new Stack<MenuStateCode>();
        /// <summary>
        /// Replaced in Awake; lookups by code take the first entry whose StateCode matches.
        /// </summary>
        private List<MenuState> m_States = new List<MenuState>();
        #endregion

        #region Properties
        public MainMenuPopUpWindow PopUp
        {
            get { return m_PopUp; }
        }

        public Loading Loading
        {
            get { return m_Loading; }
        }
        public CreateGame CreateGame
        {
            get { return m_CreateGame; }
        }
        #endregion

        #region Unity methods
        private void Awake()
        {
            // Each state only toggles its panel's GameObject. Loading and LoadingFail share
            // m_Loading and differ only in the type set before activation, so leaving either state
            // hides the same panel.
            m_States = new List<MenuState>() {
            new MenuState(MenuStateCode.MainScreen, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_MainScreen.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_MainScreen.gameObject.SetActive(false); }}}),
            new MenuState(MenuStateCode.StartGame, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_StartGameMenu.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_StartGameMenu.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.FindServer, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_ServerBrowserMenu.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_ServerBrowserMenu.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.SaveBrowser, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_SaveBrowser.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_SaveBrowser.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.CreateGame, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_CreateGame.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_CreateGame.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.Loading, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => {
                        // The type is set before SetActive, so the panel already has its mode when
                        // it becomes visible.
                        m_Loading.SetType(Loading.Type.Simple);
                        m_Loading.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_Loading.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.Options, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_Options.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_Options.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.PopUp, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_PopUp.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_PopUp.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.JoinFriends, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_JoinFriends.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_JoinFriends.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.Lobby, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_Lobby.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_Lobby.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.QuickJoin, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_QuickJoin.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_QuickJoin.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.LoadingFail, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => {
                        m_Loading.SetType(Loading.Type.Fail);
                        m_Loading.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_Loading.gameObject.SetActive(false); } } }),
            new MenuState(MenuStateCode.SaveSelector, new Dictionary<StateActionType, Action>() {
                { StateActionType.Enter, () => { m_SaveSelectorMenu.gameObject.SetActive(true); } },
                { StateActionType.Exit, () => { m_SaveSelectorMenu.gameObject.SetActive(false); } } })
            };

            // Keeps Peek valid before any screen is shown. CurrentState returns null for None, so
            // ChangeState skips Exit here, and going Back to this level enters nothing.
            m_StatesStack.Push(MenuStateCode.None);
        }

        private void Start()
        {
            // Passing true includes inactive children, so hidden panels are wired up as well.
            var allSelectableRoots = gameObject.GetComponentsInChildren<CustomSelectableRoot>(true);
            foreach (var selectableRoot in allSelectableRoots)
            {
                selectableRoot.Init(m_MappingController);
            }
            // Roots get the controller before any behaviour is initialised, because
            // MainMenuUIBehaviour.Init calls Root.MappingController.RegisterMapping when its
            // object is active.
            var allBehaviours = gameObject.GetComponentsInChildren<MainMenuUIBehaviour>(true);
            foreach (var behaviour  in allBehaviours)
            {
                behaviour.Init(m_Manager, ChangeState, Back);
            }
        }
        #endregion

        #region Methods
        public void ShowMenu()
        {
            ChangeState(MenuStateCode.MainScreen);
        }

        public void ShowLobby()
        {
            ChangeState(MenuStateCode.Lobby);
        }
        
        public void ShowLoading()
        {
            ChangeState(MenuStateCode.Loading);
        }

        /// <summary>
        /// Returns to whatever screen was below Loading on the stack. For example, None,
        /// MainScreen, Loading becomes None, MainScreen, and the main screen is entered again.
        /// </summary>
        public void CancelLoading()
        {
            Back();
        }

        /// <summary>
        /// Enters the PopUp state first, which activates the panel, and only then fills in its
        /// texts. The optional strings default to null and negBtnAvailable defaults to true.
        /// </summary>
        public void ShowPopup(string mainText, string positiveText, string negativeText = null, bool negBtnAvailable = true, string warningText = null, string editTextHint = null)
        {
            ChangeState(MenuStateCode.PopUp);
            PopUp.SetPopupData(mainText, positiveText, negativeText, negBtnAvailable, warningText, editTextHint);
        }

        public IEnumerator<MenuState> GetEnumerator()
        {
            return m_States.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_States.GetEnumerator();
        }

        private MenuState CurrentState()
        {
            // Returns null when the top code is None or any code with no entry in m_States; Peek
            // throws if the stack is empty.
            return m_States.FirstOrDefault(s => s.StateCode == m_StatesStack.Peek());
        }

        /// <summary>
        /// Exit runs before the push and Enter after, so the outgoing panel is hidden before the
        /// incoming one shows. Example: with the stack None, MainScreen, ChangeState(Options) hides
        /// the main screen, pushes Options and shows the options panel. Pushing the code already on
        /// top hides and reshows the same panel and adds a second entry.
        /// </summary>
        private void ChangeState(MenuStateCode code)
        {
            var currentState = CurrentState();
            if (currentState != null)
            {
                currentState.Invoke(StateActionType.Exit);
            }

            m_StatesStack.Push(code);

            var state = CurrentState();
            if(state != null)
            {
                state.Invoke(StateActionType.Enter);
            }
        }

        /// <summary>
        /// Mirror of ChangeState: exit the top, pop it, enter the one beneath. Example: None,
        /// MainScreen, Options gives None, MainScreen with the main screen shown again. If only
        /// None is left, the pop empties the stack and the following Peek throws, so every Back
        /// must match an earlier ChangeState.
        /// </summary>
        private void Back()
        {
            var currentState = CurrentState();
            if (currentState != null)
            {
                currentState.Invoke(StateActionType.Exit);
            }

            m_StatesStack.Pop();

            var state = CurrentState();
            if (state != null)
            {
                state.Invoke(StateActionType.Enter);
            }
        }
        #endregion
    }
}

/*
 * Keeps a single persistent changer that runs scene transitions as a small state machine. Each
 * SceneState names a scene; SetState calls Exit on the current state, stores the next one and
 * starts loading its scene, either directly or through a loading canvas. When Unity reports a
 * loaded scene, OnSceneLoaded clears the busy flag and calls Enter, which finds that scene's
 * objects and subscribes to their events. Those handlers call SetState again, moving from main
 * menu to world generation or credits and back to the menu.
 */
using BrandNewUI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneChanger : MonoBehaviour {

    /// <summary>
    /// Set by SetState and cleared by the next sceneLoaded; while it is true, further SetState
    /// requests are logged and dropped.
    /// </summary>
    private bool m_IsChangingScene;
    /// <summary>
    /// The first changer to wake; later copies destroy their whole GameObject so only one drives
    /// transitions.
    /// </summary>
    private static SceneChanger Instance;
    private SceneState m_CurrentState;
    private LoadingController m_LoadingController;

    private abstract class SceneState {

        protected readonly SceneChanger SceneChanger;

        public abstract string Scene { get; }

        public SceneState(SceneChanger changer) {
            SceneChanger = changer;
        }

        public abstract void Enter();
        public abstract void Exit();

    }

    private void Awake() {
        if(Instance == null) {
            Instance = this;
            DontDestroyOnLoad(this);
        } else {
            Destroy(gameObject);
        }
    }

    private void Start() {
        // Fires for every loaded scene and ignores its arguments, so any completed load finishes
        // the pending transition.
        SceneManager.sceneLoaded += (Scene a, LoadSceneMode b) => OnSceneLoaded();
        m_IsChangingScene = false;
        // The first state loads without a loading canvas; its Enter runs once the main menu scene
        // finishes loading.
        SetState(new MainMenuState(this), false);
    }

    private void SetState(SceneState state, bool showLoading = true) {
        if(m_IsChangingScene) {
            Debug.LogErrorFormat("SetState({0}) was called, but another scene is already loading!", state);
            return;
        }
        if(state != null) {
            Debug.Log("Changing scene state to " + state.Scene + "...");
        } else {
            Debug.LogWarning("Changing scene to null state");
        }
        // Exit runs before the load starts, while the old scene's objects still exist for handlers
        // to be removed.
        if(m_CurrentState != null) {
            Debug.Log("Exiting scene " + m_CurrentState + "...");
            m_CurrentState.Exit();
        } else {
            Debug.Log("No current scene state active, skipping exit");
        }
        m_CurrentState = state;
        m_IsChangingScene = true;
        if(showLoading) {
            // The canvas is loaded from Resources and given the scene name, so it performs the
            // load; OnSceneLoaded hides it afterwards.
            m_LoadingController = Instantiate(Resources.Load<LoadingController>("Prefabs/UI/LoadingCanvas"));
            m_LoadingController.SetLoadingScene(state.Scene, false);
        } else {
            SceneManager.LoadSceneAsync(state.Scene);
        }
    }

    private void OnSceneLoaded() {
        // Cleared before Enter so that Enter or its handlers can request the next transition.
        m_IsChangingScene = false;
        if(m_CurrentState != null) {
            m_CurrentState.Enter();
            Debug.Log("Transition to " + m_CurrentState.Scene + " complete.");
        } else {
            Debug.LogWarning("No current scene state active, skipping enter");
        }
        if(m_LoadingController != null) {
            m_LoadingController.Hide();
        }
    }

    private class MainMenuState : SceneState {

        private MainMenuManager m_Menu;
        private MainScreen m_MainScreen;

        public override string Scene { get { return Scenes.MainMenu; } }

        public MainMenuState(SceneChanger changer) : base(changer) { }

        private void StartGameHandler(NetManager.StartConfig startConfig) {
            // The load is asynchronous, so the menu still exists and can show its loading view
            // after SetState returns.
            SceneChanger.SetState(new WorldGenerationState(SceneChanger, startConfig));
            m_Menu.ShowLoading();
        }

        private void CreditsSubmitHandler() {
            SceneChanger.SetState(new CreditsState(SceneChanger));
        }

        public override void Enter() {
            m_Menu = FindObjectOfType<MainMenuManager>();
            m_MainScreen = FindObjectOfType<MainScreen>();
            // Without a menu in the scene, Enter returns before subscribing anything.
            if(m_Menu == null) {
                return;
            }
            m_Menu.OnStartGame += StartGameHandler;
            m_MainScreen.OnCreditsClick += CreditsSubmitHandler;
            m_Menu.ShowMenu();
        }

        public override void Exit() {
            m_Menu.OnStartGame -= StartGameHandler;
            m_MainScreen.OnCreditsClick -= CreditsSubmitHandler;
        }

    }

    private class WorldGenerationState : SceneState {

        private NetManager m_NetManager;
        private readonly NetManager.StartConfig m_StartConfig;

        public override string Scene { get { return Scenes.WorldGeneration; } }

        public WorldGenerationState(SceneChanger changer, NetManager.StartConfig startConfig) : base(changer) {
            m_StartConfig = startConfig;
        }

        /// <summary>
        /// Starts the NetManager with the config chosen in the menu; Enter calls it once on
        /// arrival.
        /// </summary>
        private void Retry() {
            m_NetManager.Init(m_StartConfig);
        }

        private void DisconnectHandler(DisconnectReason reason) {
            Debug.LogFormat("Got disconnected, reason: {0}", reason);
            SceneChanger.SetState(new MainMenuState(SceneChanger));
        }

        public override void Enter() {
            m_NetManager = FindObjectOfType<NetManager>();
            m_NetManager.OnDisconnect += DisconnectHandler;
            FindObjectOfType<FinalLaboratorySystem>().EndGameReached += OnEndGameReached;
            Retry();
        }

        private void OnEndGameReached() {
            // Removes the disconnect handler before disconnecting on purpose, otherwise
            // DisconnectHandler would also request the main menu; the second SetState would then
            // be dropped as a load is already running.
            m_NetManager = FindObjectOfType<NetManager>();
            m_NetManager.OnDisconnect -= DisconnectHandler;
            m_NetManager.Disconnect(DisconnectReason.UserInput);
            SceneChanger.SetState(new CreditsState(SceneChanger));
        }

        public override void Exit() {
            m_NetManager.OnDisconnect -= DisconnectHandler;
        }

    }

    private class CreditsState : SceneState {

        private Credits m_Credits;

        public override string Scene { get { return Scenes.Credits; } }

        public CreditsState(SceneChanger changer) : base(changer) { }

        private void LeaveCreditsHandler() {
            SceneChanger.SetState(new MainMenuState(SceneChanger));
        }

        public override void Enter() {
            m_Credits = FindObjectOfType<Credits>();
            // With no Credits object, nothing is subscribed and the player has no handler to leave
            // the scene.
            if(m_Credits == null) {
                Debug.LogError("Can't find object of type Credits");
                return;
            }
            m_Credits.OnLeaveCredits += LeaveCreditsHandler;
        }

        public override void Exit() {
            m_Credits.OnLeaveCredits -= LeaveCreditsHandler;
        }

    }

}

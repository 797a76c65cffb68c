// Stand-in for the Unity engine's scene management: loading a scene runs what the start registered for its name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle) => m_Handle = handle;

        public string name => SceneManager.Info(this)?.Name;

        public GameObject[] GetRootGameObjects()
        {
            Scene self = this;
            // A scene that is not loaded, or an unknown handle, gives an empty array here, unlike
            // Unity, which throws ArgumentException for a scene that is not loaded.
            return EngineLoop.AllGameObjects().Where(go => go.m_Transform.m_Parent == null && !go.m_IsAsset && go.m_Scene == self).ToArray();
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;

        public override bool Equals(object other) => other is Scene s && Equals(s);

        public override int GetHashCode() => m_Handle;

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo
        {
            internal string Name;
            internal bool Loaded;
        }

        sealed class PendingLoad
        {
            internal string Name;
            internal LoadSceneMode Mode;
            internal AsyncOperation Operation;
        }

        static readonly List<string> s_Registered = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly Dictionary<int, SceneInfo> s_Scenes = new Dictionary<int, SceneInfo>
        {
            [1] = new SceneInfo { Name = "", Loaded = true },
            [2] = new SceneInfo { Name = "DontDestroyOnLoad", Loaded = true },
        };
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static int s_NextHandle = 3;
        static Scene s_Active = new Scene(1);
        static Scene? s_Building;

        internal static Scene DontDestroyOnLoadScene => new Scene(2);

        // The scene that new objects join: the one being built, else the active one.
        internal static Scene SceneForNewObjects => s_Building ?? s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // For the start: what loading the scene of that name builds (its objects); the order of
        // registration gives the build index.
        public static void Register(string name, Action build)
        {
            if (!s_Builders.ContainsKey(name))
                s_Registered.Add(name);
            s_Builders[name] = build;
        }

        internal static SceneInfo Info(Scene scene) => s_Scenes.TryGetValue(scene.m_Handle, out SceneInfo info) ? info : null;

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < s_Registered.Count ? s_Registered[buildIndex] : "#" + buildIndex;

        static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var load = new PendingLoad { Name = sceneName, Mode = mode, Operation = new AsyncOperation(0f) };
            s_Pending.Add(load);
            return load.Operation;
        }

        // On exit: the loads still queued and the scripts' handlers go with the process (a later start begins anew).
        internal static void Shutdown()
        {
            s_Pending.Clear();
            sceneLoaded = null;
        }

        // Called at the start of each frame: the first queued load reaches 0.9, and is made when its activation is allowed.
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad load = s_Pending[0];
                load.Operation.progress = 0.9f;
                if (!load.Operation.allowSceneActivation)
                    return;
                s_Pending.RemoveAt(0);
                Load(load.Name, load.Mode);
                load.Operation.Complete();
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var scene = new Scene(s_NextHandle++);
            s_Scenes[scene.m_Handle] = new SceneInfo { Name = sceneName, Loaded = true };
            if (mode == LoadSceneMode.Single)
            {
                foreach (KeyValuePair<int, SceneInfo> old in s_Scenes.Where(p => p.Value.Loaded && p.Key != 2 && p.Key != scene.m_Handle).ToArray())
                {
                    var oldScene = new Scene(old.Key);
                    foreach (GameObject root in oldScene.GetRootGameObjects())
                        EngineLoop.DestroyNow(root);
                    old.Value.Loaded = false;
                }
                s_Active = scene;
            }
            s_Building = scene;
            try
            {
                s_Builders[sceneName]();
            }
            finally
            {
                s_Building = null;
            }
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}

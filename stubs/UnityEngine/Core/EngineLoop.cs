// Stand-in for the Unity engine's player loop: the start (host) calls RunFrame once per frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();

        // Set by Application.Quit; the start stops running frames when it sees it.
        public static bool QuitRequested { get; internal set; }

        // Runs one frame, its length measured on the real clock.
        public static void RunFrame() => RunFrame(Time.RealtimeSinceLastFrame());

        // Runs one frame of the given length in seconds of real time.
        public static void RunFrame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            SceneManager.ProcessPending();
            CallStarts();
            while (Time.NextFixedStep())
            {
                Broadcast("FixedUpdate");
                Coroutines.Tick(Coroutines.Phase.FixedUpdate);
            }
            Time.EndFixedSteps();
            Broadcast("Update");
            RunInvokes();
            Coroutines.Tick(Coroutines.Phase.Update);
            FrameSteps.Run();
            Broadcast("LateUpdate");
            ProcessDestroys();
            Coroutines.Tick(Coroutines.Phase.EndOfFrame);
            Input.EndFrame();
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            s_GameObjects.RemoveAll(go => go.m_Destroyed);
        }

        // Sends OnApplicationQuit, then disables and destroys every object, as the engine does on exit; a later start
        // (the next test) begins anew.
        public static void Shutdown()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed)
                    Messages.Call(mb, "OnApplicationQuit");
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                    DestroyNow(go);
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                DestroyNow(so);
            PlayerPrefs.Save();
            SceneManagement.SceneManager.Shutdown();
            AI.NavMesh.Shutdown();
            QuitRequested = false;
        }

        // For the start: a prefab, kept as an asset (in no scene, never active, no messages). Objects parented
        // under it become part of it; Instantiate makes live copies of it.
        public static GameObject NewPrefab(string name) => new GameObject(name, true);

        internal static void Register(GameObject go) => s_GameObjects.Add(go);

        internal static void Register(ScriptableObject so) => s_ScriptableObjects.Add(so);

        internal static IEnumerable<GameObject> AllGameObjects() => s_GameObjects.Where(go => !go.m_Destroyed).ToArray();

        internal static void ComponentAdded(Component c)
        {
            FrameSteps.Added(c);
            if (!(c is MonoBehaviour mb))
                return;
            s_Behaviours.Add(mb);
            if (c.m_GameObject.activeInHierarchy)
                Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
                return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_Live && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_Live = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.m_Live)
                return;
            mb.m_Live = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy || !mb.m_Awoken)
                return;
            if (mb.m_Enabled)
                Wake(mb);
            else
                Sleep(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (active == wasActive)
                return;
            if (active)
                Activate(go);
            else
                Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
                Wake(mb);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf)
                    Activate(child.m_GameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
            {
                Sleep(mb);
                mb.StopAllCoroutines();
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf)
                    Deactivate(child.m_GameObject);
        }

        static void CallStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Live || mb.m_Started || mb.m_Destroyed || Doomed(mb))
                    continue;
                mb.m_Started = true;
                if (Messages.Call(mb, "Start") is System.Collections.IEnumerator routine)
                    Coroutines.Start(mb, routine, null);
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Live && mb.m_Started && !mb.m_Destroyed)
                    Messages.Call(mb, message);
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                foreach (MonoBehaviour.Invocation inv in mb.m_Invokes.ToArray())
                {
                    if (mb.m_Destroyed || !mb.m_Invokes.Contains(inv) || Time.time < inv.m_Time)
                        continue;
                    if (inv.m_Repeat > 0f)
                        inv.m_Time += inv.m_Repeat;
                    else
                        mb.m_Invokes.Remove(inv);
                    if (Messages.Find(mb.GetType(), inv.m_Method) == null)
                        Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{inv.m_Method} couldn't be called.");
                    else
                        Messages.Call(mb, inv.m_Method);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay <= 0f)
                obj.m_DestroyScheduled = true;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        // Start is not sent to a behaviour that is to be destroyed at the end of this frame, nor on such an object.
        static bool Doomed(MonoBehaviour mb)
        {
            if (mb.m_DestroyScheduled)
                return true;
            for (Transform t = mb.m_GameObject.m_Transform; t != null; t = t.m_Parent)
                if (t.m_GameObject.m_DestroyScheduled)
                    return true;
            return false;
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                int i = s_PendingDestroy.FindIndex(p => p.Value <= Time.time);
                if (i < 0)
                    return;
                Object obj = s_PendingDestroy[i].Key;
                s_PendingDestroy.RemoveAt(i);
                if (obj)
                    DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                        Deactivate(go);
                    DestroyTree(go);
                    go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                    go.m_Transform.m_Parent = null;
                    break;
                case Transform t:
                    if (t.m_GameObject)
                        Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                        Dismantle(mb);
                    c.m_GameObject.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    Messages.Call(so, "OnDisable");
                    Messages.Call(so, "OnDestroy");
                    so.m_Destroyed = true;
                    s_ScriptableObjects.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void Dismantle(MonoBehaviour mb)
        {
            Sleep(mb);
            mb.StopAllCoroutines();
            mb.CancelInvoke();
            if (mb.m_Awoken && !mb.m_Destroyed)
                Messages.Call(mb, "OnDestroy");
        }

        static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed)
                return;
            // As in the engine, the object's other components are still there while each one's OnDestroy runs.
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb)
                    Dismantle(mb);
            foreach (Component c in go.m_Components)
                c.m_Destroyed = true;
            go.m_Destroyed = true;
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                DestroyTree(child.m_GameObject);
        }
    }
}

// The start: plays the engine's part. It sets the static assets, registers the scenes, loads the first one and runs
// frames until the game quits. Standard input is the keyboard and mouse (one command a line), standard output the
// screen (the texts of the active UI, on "show"); the game's log goes to standard error. While no input waits, the
// game runs in real time, as a game does.
using System;
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        // Each frame is this long in game time; a command is followed by SettleFrames frames.
        public const float FrameTime = 1f / 60f;
        public const int SettleFrames = 30;
        const int StartFrames = 240;

        const string Help =
            "commands: show | look | click <object>[#n] | dclick <object>[#n] | rclick <object>[#n] <x> <y> | type <text> |\n" +
            "  drag <object>[#n] <object>[#n] |\n" +
            "  key <KeyCode> | hold <KeyCode> | release <KeyCode> | aim <x> <z> | frames <n> | wait <seconds> | help\n" +
            "  the menu's buttons submit on a double click (dclick); a single click selects; <object>#<n> is the n-th of that\n" +
            "  name; rclick is a right click at a screen point; hold keeps a key down until release; aim puts the mouse on a\n" +
            "  world point";

        public static int Main(string[] args)
        {
            Debug.unityLogger.logHandler = new ErrorLog();
            Start();
            Show();
            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string read; (read = Console.ReadLine()) != null;)
                    input.Add(read);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!EngineLoop.QuitRequested && !input.IsCompleted)
            {
                if (!input.TryTake(out string line))
                    RealTimeFrame();
                else if (Command(line.Trim()))
                    Frames(SettleFrames);
            }
            EngineLoop.Shutdown();
            return 0;
        }

        // Sets the assets, registers the scenes and runs the first scene until the main menu is up.
        public static void Start()
        {
            Assets.Load();
            MenuScenes.Register();
            WorldScene.Register();
            // The user's mouse rests in the middle of the game's window.
            Input.MoveMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            UnityEngine.SceneManagement.SceneManager.LoadScene(MenuScenes.First);
            Frames(StartFrames);
        }

        // Runs frames; as in the engine, an exception that escapes the game's code is logged and the game goes on.
        public static void Frames(int count)
        {
            for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
            {
                try
                {
                    EngineLoop.RunFrame(FrameTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static readonly Stopwatch s_FrameClock = Stopwatch.StartNew();

        // Runs one frame and waits out the rest of its time on the real clock.
        static void RealTimeFrame()
        {
            Frames(1);
            int rest = (int)(FrameTime * 1000 - s_FrameClock.ElapsedMilliseconds);
            if (rest > 0)
                Thread.Sleep(rest);
            s_FrameClock.Restart();
        }

        // Runs one line of input; true when frames should follow.
        public static bool Command(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "":
                    return false;
                case "show":
                    Show();
                    return false;
                case "click":
                    return Click(rest, 1);
                case "dclick":
                    return Click(rest, 2);
                case "rclick":
                    string[] at = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    return at.Length == 3 && float.TryParse(at[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float sx)
                        && float.TryParse(at[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float sy)
                        ? Click(at[0], 1, PointerEventData.InputButton.Right, new Vector2(sx, sy)) : Fail("rclick takes an object and a screen point: <object> <x> <y>");
                case "type":
                    return Type(rest);
                case "drag":
                    string[] ends = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    return ends.Length == 2 ? Drag(ends[0], ends[1]) : Fail("drag takes two objects: <from> <onto>");
                case "key":
                case "hold":
                case "release":
                    if (!Enum.TryParse(rest, true, out KeyCode key))
                        return Fail("no key " + rest);
                    if (verb == "key")
                        Input.TapKey(key);
                    else if (verb == "hold")
                        Input.PressKey(key);
                    else
                        Input.ReleaseKey(key);
                    return true;
                case "aim":
                    string[] point = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    return point.Length == 2 ? WorldView.Aim(point[0], point[1]) : Fail("aim takes two numbers: x z");
                case "look":
                    WorldView.Look();
                    return false;
                case "frames":
                    if (!int.TryParse(rest, out int n))
                        return Fail("frames takes a number");
                    Frames(n);
                    return false;
                case "wait":
                    if (!float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                        return Fail("wait takes a number of seconds");
                    for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds && !EngineLoop.QuitRequested;)
                        RealTimeFrame();
                    return false;
                default:
                    if (verb != "help")
                        Console.WriteLine("unknown command: " + verb);
                    Console.WriteLine(Help);
                    return false;
            }
        }

        static bool Fail(string message)
        {
            Console.WriteLine(message);
            return false;
        }

        // The active object of that name; "name#n" is the n-th active object of that name (from 1).
        static GameObject Named(string name)
        {
            int hash = name.LastIndexOf('#');
            int nth = hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) ? n : 1;
            if (hash > 0)
                name = name.Substring(0, hash);
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(go => go.name == name).Skip(nth - 1).FirstOrDefault();
        }

        // The left button pressed on one object, moved and released over another, as the engine's input module sends a
        // drag: begin and drag to the first, the pointer entering the second, the end of the drag to the first. Over an
        // object of the world the pointer enters no UI object: the mouse moves onto it, and the move's frames let the
        // selector (which looks every 0.1 s) take its usable.
        public static bool Drag(string from, string onto)
        {
            GameObject source = Named(from), target = Named(onto);
            if (source == null || target == null)
                return Fail("no active object " + (source == null ? from : onto));
            var data = new PointerEventData(EventSystem.current) { pointerId = -1, button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(source, data, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(source, data, ExecuteEvents.dragHandler);
            if (target.transform is RectTransform)
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerEnterHandler);
            else
            {
                Input.MoveMouse(Camera.main.WorldToScreenPoint(target.transform.position));
                Frames(SettleFrames);
            }
            ExecuteEvents.Execute(source, data, ExecuteEvents.endDragHandler);
            return true;
        }

        // The object that the pointer entered last, until the mouse moves elsewhere (onto another object, or `aim`).
        static GameObject s_PointerOver;

        // The mouse has moved onto the next object (none: the world): the pointer leaves the one it was over.
        internal static void PointerMoves(GameObject next = null)
        {
            if (s_PointerOver != null && s_PointerOver != next)
                ExecuteEvents.Execute(s_PointerOver, new PointerEventData(EventSystem.current) { pointerId = -1 }, ExecuteEvents.pointerExitHandler);
            s_PointerOver = next;
        }

        // A left click (or a double click) on the active object of that name, as the engine's input module sends it.
        public static bool Click(string name, int clicks, PointerEventData.InputButton button = PointerEventData.InputButton.Left,
            Vector2 position = default)
        {
            GameObject target = Named(name);
            if (target == null)
                return Fail("no active object " + name);
            // A user's click has the mouse on what it clicks (a UI object's screen point is its position, a model's its
            // camera's view of it, a right click's the given point): the mouse goes there and a frame passes under it.
            if (position == default)
                position = target.GetComponent<Collider>() != null && Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(target.transform.position) : (Vector2)target.transform.position;
            Input.MoveMouse(position);
            PointerMoves(target);
            Frames(1);
            // The engine's pointer ids of the mouse buttons: -1 left, -2 right.
            var data = new PointerEventData(EventSystem.current) { pointerId = -1 - (int)button, button = button, position = position };
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerEnterHandler);
            for (int i = 1; i <= clicks; i++)
            {
                data.clickCount = i;
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
            }
            // A click on an object with a collider (a model in the world) sends it the engine's mouse messages.
            if (target.GetComponent<Collider>() != null)
                foreach (string message in new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" })
                    target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            return true;
        }

        // Types into the focused input field: its text becomes the given text.
        public static bool Type(string text)
        {
            InputField field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.isFocused);
            if (field == null)
                return Fail("no input field is being edited (dclick one first)");
            field.text = text;
            return true;
        }

        // The screen: the texts of the active UI in hierarchy order, each with the clickable object it belongs to; an
        // image shows as the name of its sprite (in brackets) when its sprite has one.
        public static void Show()
        {
            Console.WriteLine("----");
            foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
                foreach (Component c in root.GetComponentsInChildren<Component>())
                {
                    string text = c is Text t ? t.text : c is InputField f ? "\"" + Shown(f) + "\""
                        : c is Image i && i.sprite != null && !string.IsNullOrEmpty(i.sprite.name) ? "(" + i.sprite.name + ")" : null;
                    if (string.IsNullOrEmpty(text))
                        continue;
                    GameObject clickable = Clickable(c.transform);
                    Console.WriteLine(clickable == null ? text : "[" + clickable.name + "] " + text);
                }
        }

        // A password field shows a star for each character.
        static string Shown(InputField field) =>
            field.contentType == InputField.ContentType.Password ? new string('*', field.text.Length) : field.text;

        static GameObject Clickable(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t.GetComponents<Component>().Any(c => c is IPointerClickHandler || c is Collider))
                    return t.gameObject;
            return null;
        }

        // The game's log goes to standard error, so that standard output is the screen.
        sealed class ErrorLog : ILogHandler
        {
            public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) =>
                Console.Error.WriteLine(logType + ": " + (args == null || args.Length == 0 ? format : string.Format(format, args)));

            public void LogException(Exception exception, UnityEngine.Object context) =>
                Console.Error.WriteLine("Exception: " + exception);
        }
    }
}

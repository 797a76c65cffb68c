/*
 * Routes player input to layered handlers. Each InputAction has a stack of Mappings and each
 * SubscribedValueType has a stack of Vector2 callbacks, and only the top entry of a stack is
 * called. Every frame Update decides whether keyboard and mouse or gamepad is active, refreshes
 * the pad type, and then polls only that device: bound keys become Down, Hold and Up calls, and
 * stick or mouse readings become Vector2 values. Awake seeds every stack with a no-op entry.
 * RegisterMapping and SubscribeToValue push newer handlers above it, and the unregister methods
 * remove them again. The same device and pad type also choose the key-hint icons and text.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace BrandNewUI
{
    public class MappingController : MonoBehaviour
    {
        [SerializeField]
        private KeyHintIconStorage m_KeyHintIconStorage;
        [SerializeField]
        private KeyBindManager m_KeyBindManager;

        public KeyBindManager KeyBindManager
        {
            get
            {
                return m_KeyBindManager;
            }
        }

        /// <summary>
        /// Set once a pad whose name marks it as PS4 has been seen, and never cleared in this
        /// class. While it is set, Xbox bindings no longer count as gamepad activity.
        /// </summary>
        private bool isXboxInputsFuckd;

        private float m_LastChangeInputDeviceTime;
        private InputDeviceType m_CurrentInputDevice;
        public InputDeviceType CurrentInputDevice
        {
            get
            {
                return m_CurrentInputDevice;
            }
            private set
            {
                // A switch within half a second of the last one is ignored. After a change at 10.0
                // s, a switch at 10.4 s is dropped and one at 10.6 s goes through. The stamp
                // starts at 0, so switches in the first half second of play are dropped too.
                if (Time.time - 0.5f <= m_LastChangeInputDeviceTime)
                    return;

                m_CurrentInputDevice = value;
                // Listeners run after the new device has been stored, so they read the updated
                // value.
                CurrentInputDeviceChanged();
                m_LastChangeInputDeviceTime = Time.time;
            }
        }
        public event System.Action CurrentInputDeviceChanged = delegate { };

        private GamePadType m_GamePadType = GamePadType.PS4;
        public GamePadType GamePadType
        {
            get
            {
                return m_GamePadType;
            }
            private set
            {
                var old = m_GamePadType;
                m_GamePadType = value;
                // A pad type change reuses the device-changed event. Update assigns this every
                // frame, so only a real change fires it.
                if (m_GamePadType != old)
                    CurrentInputDeviceChanged();
            }
        }

        public Sprite GetHintIcon(InputAction action)
        {
            VirtualKeyCode key = m_KeyBindManager.GetKeyCode(action, CurrentInputDevice, GamePadType);
            // When Steam reports the first controller as a PS4 type, the icon comes from
            // GetFakeDShockIcon instead of the lookup by device and pad type.
            if (SteamManager.Initialized && SteamController.GetInputTypeForHandle(SteamController.GetControllerForGamepadIndex(0)) == ESteamInputType.k_ESteamInputType_PS4Controller)
                return m_KeyHintIconStorage.GetFakeDShockIcon(key);

            return m_KeyHintIconStorage.GetIcon(key, CurrentInputDevice, GamePadType);
        }

        public string GetHintText(InputAction action)
        {
            VirtualKeyCode key = m_KeyBindManager.GetKeyCode(action, CurrentInputDevice, GamePadType);
            // An action with no binding on the current device gives an empty hint.
            if (key == null)
                return string.Empty;

            return key.Hint;
        }

        public string DebugInfo
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                var format = "{0} : {1}\n";
                foreach (InputAction action in m_Mappings.Keys)
                {
                    // Lists each action together with the name of its top mapping.
                    sb.AppendFormat(format, action, m_Mappings[action].Peek().Name);
                }
                return sb.ToString();
            }
        }

        public IEnumerable<Mapping> GetMappingsOnAction(InputAction action)
        {
            RemovableStack<Mapping> mappings;
            if (!m_Mappings.TryGetValue(action, out mappings))
            {
                yield break;
            }
            // Indices run from Count - 1 down to 0, and each is read through Peek(i). An action
            // with no stack yields nothing.
            for (int i = mappings.Count - 1; i >= 0; i--)
            {
                yield return mappings.Peek(i);
            }
        }

        public VirtualKeyCode GetKeyCode(InputAction action)
        {
            return KeyBindManager.GetKeyCode(action, CurrentInputDevice, GamePadType);
        }

        /// <summary>
        /// After Awake this holds every InputAction except None, so indexing it with None throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<InputAction, RemovableStack<Mapping>> m_Mappings =
           new Dictionary<InputAction, RemovableStack<Mapping>>();
        private Dictionary<SubscribedValueType, RemovableStack<Action<Vector2>>> m_SubscribedValue =
           new Dictionary<SubscribedValueType, RemovableStack<Action<Vector2>>>();

        private void Awake()
        {
            var actionsDic = new Dictionary<InputAction, System.Action<InputKeyActionType>>();
            foreach (InputAction action in Enum.GetValues(typeof(InputAction)))
            {
                if (action == InputAction.None)
                    continue;

                actionsDic.Add(action, delegate (InputKeyActionType keyState) { });
                m_Mappings[action] = new RemovableStack<Mapping>();
            }
            // DefaultEmpty is registered first with a no-op handler for each action, so it sits
            // beneath every later mapping and Peek in the polling loops always has a target.
            RegisterMapping(new MappingSet("DefaultEmpty", actionsDic));

            foreach (SubscribedValueType value in Enum.GetValues(typeof(SubscribedValueType)))
            {
                var stack = new RemovableStack<Action<Vector2>>();
                // A no-op callback at the bottom of each value stack means the polling code can
                // call Peek without a subscriber being present.
                stack.Push(delegate (Vector2 axis) { });
                m_SubscribedValue.Add(value, stack);
            }
        }

        private void Start()
        {
            // Sets the pad type once before the first Update polls any input.
            GamePadType = CheckGamePadType();
        }

        private void Update()
        {
            // Keyboard is checked first, so when both devices report input in the same frame the
            // keyboard wins.
            if (CheckKeyboardInput())
            {
                CurrentInputDevice = InputDeviceType.Keyboard;
            }
            else if (CheckGamePadInput())
            {
                CurrentInputDevice = InputDeviceType.GamePad;
            }
            GamePadType = CheckGamePadType();

            // Only the active device is polled, so the other device's keys and axes are ignored
            // this frame.
            switch (CurrentInputDevice)
            {
                case InputDeviceType.Keyboard:
                    UpdateKeyboardInput();
                    break;
                case InputDeviceType.GamePad:
                    UpdateGamePadInput();
                    break;
            }
        }

        private bool CheckKeyboardInput()
        {
            // Returning false while already on keyboard means the setter runs only on a real
            // switch.
            if (CurrentInputDevice == InputDeviceType.Keyboard)
                return false;

            if (m_KeyBindManager.AnyKey(InputDeviceType.Keyboard, GamePadType.None))
                return true;

            // Mouse movement alone also counts as keyboard-side input.
            if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
                return true;

            return false;
        }

        private bool CheckGamePadInput()
        {
            // PS4 bindings always count as activity, while Xbox bindings count only until a PS4
            // pad has been seen.
            var result = (!isXboxInputsFuckd && m_KeyBindManager.AnyKey(InputDeviceType.GamePad, GamePadType.Xbox))
                || (m_KeyBindManager.AnyKey(InputDeviceType.GamePad, GamePadType.PS4));

            //  Already in gamepad mode
            if (result && CurrentInputDevice == InputDeviceType.GamePad)
                return false;

            return result;
        }

        private GamePadType CheckGamePadType()
        {
            if (SteamManager.Initialized)
            {
                ESteamInputType type = SteamController.GetInputTypeForHandle(SteamController.GetControllerForGamepadIndex(0));
                if (type == ESteamInputType.k_ESteamInputType_PS4Controller)
                    return GamePadType.Xbox;
            }

            //  Check Xbox or PS4 controller
            var names = Input.GetJoystickNames();
            // With no name array, no pad type is assumed.
            if (names == null) //  Fix for Steam
                return GamePadType.None;

            bool isPS = false;
            foreach (var n in names)
            {
                // A joystick whose name contains "Wireless Controller" marks the pad as PS4. Any
                // other set of names, an empty one included, gives Xbox.
                if (n.Contains("Wireless Controller"))
                {
                    isPS = true;
                    break;
                }
            }

            if (isPS)
            {
                isXboxInputsFuckd = true;
                return GamePadType.PS4;
            }
            else
            {
                return GamePadType.Xbox;
            }
        }

        private void UpdateKeyboardInput()
        {
            //  Check action set
            foreach (InputAction action in m_Mappings.Keys)
            {
                VirtualKeyCode key = m_KeyBindManager.GetKeyCode(action, InputDeviceType.Keyboard, GamePadType.None);
                // Actions without a keyboard binding are skipped.
                if (key == default(VirtualKeyCode))
                    continue;

                // The three checks are independent, so one frame can deliver both Down and Hold to
                // the top mapping. Hold is sent on every frame in which GetKey reports true.
                if (key.GetKeyDown())
                    m_Mappings[action].Peek().Action(InputKeyActionType.Down);
                if (key.GetKey())
                    m_Mappings[action].Peek().Action(InputKeyActionType.Hold);
                if (key.GetKeyUp())
                    m_Mappings[action].Peek().Action(InputKeyActionType.Up);
            }

            //  Check value sets
            var axis = Input.mousePosition;
            // Screen.width / 2 uses integer division, and the result is an offset from the screen
            // centre. On a 1920 x 1080 screen, a cursor at (1000, 300) becomes (40, -240).
            axis.x = axis.x - Screen.width / 2;
            axis.y = axis.y - Screen.height / 2;
            m_SubscribedValue[SubscribedValueType.LookingDirection].Peek()(new Vector2(axis.x, axis.y));

            var scrollWheelAxis = Input.GetAxis("Mouse ScrollWheel");
            // Scroll sends only a y value, read from the scroll-wheel axis.
            m_SubscribedValue[SubscribedValueType.Scroll].Peek()(new Vector2(0f, scrollWheelAxis));
        }

        private void UpdateGamePadInput()
        {
            //  Check action set
            foreach (InputAction action in m_Mappings.Keys)
            {
                VirtualKeyCode key = m_KeyBindManager.GetKeyCode(action, InputDeviceType.GamePad, GamePadType);
                if (key == default(VirtualKeyCode))
                    continue;

                if (key.GetKeyDown())
                    m_Mappings[action].Peek().Action(InputKeyActionType.Down);
                if (key.GetKey())
                    m_Mappings[action].Peek().Action(InputKeyActionType.Hold);
                if (key.GetKeyUp())
                    m_Mappings[action].Peek().Action(InputKeyActionType.Up);
            }

            //  Check value sets
            float xLeftAxis = 0f, yLeftAxis = 0f;
            float xRightAxis = 0f, yRightAxis = 0f;
            // With pad type None neither case matches, so all stick values stay zero.
            switch (GamePadType)
            {
                case GamePadType.Xbox:
                    xLeftAxis = Input.GetAxis("GPLeftStickHorizontal");
                    yLeftAxis = Input.GetAxis("GPLeftStickVertical");
                    xRightAxis = Input.GetAxis("GPRightStickHorizontal");
                    yRightAxis = Input.GetAxis("GPRightStickVertical");
                    break;
                case GamePadType.PS4:
                    xLeftAxis = Input.GetAxis("DSLeftStickHorizontal");
                    yLeftAxis = Input.GetAxis("DSLeftStickVertical");
                    xRightAxis = Input.GetAxis("DSRightStickHorizontal");
                    yRightAxis = Input.GetAxis("DSRightStickVertical");
                    break;
            }
            // The left stick drives movement. The right stick feeds both looking direction and
            // scroll.
            m_SubscribedValue[SubscribedValueType.MoveDirection].Peek()(new Vector2(xLeftAxis, yLeftAxis));
            m_SubscribedValue[SubscribedValueType.LookingDirection].Peek()(new Vector2(xRightAxis, yRightAxis));
            m_SubscribedValue[SubscribedValueType.Scroll].Peek()(new Vector2(xRightAxis, yRightAxis));
        }

        #region UpdateRegistrationInfo
        public void RegisterMapping(IMappingSet data)
        {
            // A null set is ignored.
            if (data == null)
                return;

            foreach (Mapping mapping in data.GetMappings())
            {
                // A mapping already in its action's stack is not pushed again, so registering the
                // same set twice adds nothing. The mapping's Input must be one of the keys created
                // in Awake.
                if (!m_Mappings[mapping.Input].Contains(mapping))
                    m_Mappings[mapping.Input].Push(mapping);
            }
        }

        public void UnregisterMapping(IMappingSet data)
        {
            if (data == null)
                return;

            foreach (Mapping mapping in data.GetMappings())
            {
                // Removal is by value, so a mapping is taken out wherever it sits in the stack,
                // not only from the top.
                m_Mappings[mapping.Input].Remove(mapping);
            }
        }

        public void SubscribeToValue(SubscribedValueType value, Action<Vector2> callback)
        {
            if (callback == null)
            {
                Debug.LogError("Try to Register NULL Callback");
                return;
            }
            // A duplicate callback is skipped. A new callback goes on top and replaces the
            // previous top as the receiver until it is removed.
            if (!m_SubscribedValue[value].Contains(callback))
                m_SubscribedValue[value].Push(callback);
        }

        public void UnsubscribeToValue(SubscribedValueType value, Action<Vector2> callback)
        {
            if (callback == null)
            {
                Debug.LogError("Try to Register NULL Callback");
                return;
            }
            // Removal is by value, so a callback below the top can be removed too.
            m_SubscribedValue[value].Remove(callback);
        }
        #endregion

        //  Test Debug Tools
        private bool windowOn;
        public void ToggleDebugWindow()
        {
            // Toggles whether OnGUI draws the input-device debug window.
            windowOn = !windowOn;
        }

        private void OnGUI()
        {
            // Draws a window with id 0 at (20, 20), sized 200 by 250 pixels.
            if (windowOn)
                GUILayout.Window(0, new Rect(new Vector2(20, 20), new Vector2(200, 250)), WindowContent, "Input Devices", GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
        }

        private void WindowContent(int wID)
        {
            var text = "";
            text += "Current devices:\n";
            var deviceNames = Input.GetJoystickNames();
            foreach (var deviceName in deviceNames)
            {
                // Empty joystick names are left out of the list.
                if (!String.IsNullOrEmpty(deviceName))
                    text += deviceName + "\n";
            }
            text += "_______\n";

            if (SteamManager.Initialized)
            {
                ESteamInputType type = SteamController.GetInputTypeForHandle(SteamController.GetControllerForGamepadIndex(0));
                if (type == ESteamInputType.k_ESteamInputType_PS4Controller)
                    text += "PS4 emulation: ON\n";
                else
                    text += "PS4 emulation: OFF\n";
                text += "Type: " + type;
            }
            text += "PS4 emulation: OFF\n";
            text += "_______\n";

            //  Gamepad input
            var gamepadInput = m_KeyBindManager.AnyKey(InputDeviceType.GamePad, GamePadType.Xbox) || m_KeyBindManager.AnyKey(InputDeviceType.GamePad, GamePadType.PS4);
            // Reports whether any gamepad binding is pressed for either pad type, without the Xbox
            // restriction that CheckGamePadInput applies.
            text += "GpadInput: " + gamepadInput + "\n";

            // Shows the raw right-stick axes of the PS4 input set.
            text += "DSRightStickVertical = " + Input.GetAxis("DSRightStickVertical") + "\n";
            text += "DSRightStickHorizontal = " + Input.GetAxis("DSRightStickHorizontal") + "\n";

            GUILayout.Label(text);
        }
    }
}

// Stand-in for the Unity engine's Input: the start feeds keys and the mouse's position between frames; a move of the
// mouse gives the axes "Mouse X" and "Mouse Y" for one frame. No virtual button or other axis is fed, so those stay
// at rest.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();
        static readonly HashSet<string> s_ButtonsDown = new HashSet<string>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }

        // Unity's default sensitivity of the mouse axes: an axis is the move in pixels times this.
        const float MouseSensitivity = 0.1f;

        // For the start: the mouse moves to that point of the screen (pixels from the bottom left).
        public static void MoveMouse(Vector3 position)
        {
            s_Axes["Mouse X"] = (position.x - mousePosition.x) * MouseSensitivity;
            s_Axes["Mouse Y"] = (position.y - mousePosition.y) * MouseSensitivity;
            mousePosition = new Vector3(position.x, position.y, 0f);
        }

        // For the start: a key goes down (GetKeyDown is true in the next frame) and stays held.
        public static void PressKey(KeyCode key)
        {
            if (s_Held.Add(key))
                s_Down.Add(key);
        }

        // For the start: a held key comes up (GetKeyUp is true in the next frame).
        public static void ReleaseKey(KeyCode key)
        {
            if (s_Held.Remove(key))
                s_Up.Add(key);
        }

        // For the start: a key pressed for one frame, released in the frame after.
        public static void TapKey(KeyCode key)
        {
            PressKey(key);
            s_ReleaseNext.Add(key);
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_ButtonsDown.Clear();
            s_Axes.Remove("Mouse X");
            s_Axes.Remove("Mouse Y");
            foreach (KeyCode key in s_ReleaseNext)
                ReleaseKey(key);
            s_ReleaseNext.Clear();
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool GetButtonDown(string buttonName) => s_ButtonsDown.Contains(buttonName);

        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;

        // No smoothing is applied, so the raw value is the value.
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        public static string[] GetJoystickNames() => Array.Empty<string>();
    }
}

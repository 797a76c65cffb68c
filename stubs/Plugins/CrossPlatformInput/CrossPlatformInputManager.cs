// Stand-in for Unity Standard Assets' CrossPlatformInputManager: reads the engine's Input.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static bool GetButtonDown(string name) => Input.GetButtonDown(name);

        public static float GetAxis(string name) => Input.GetAxis(name);
    }
}

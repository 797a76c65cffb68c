// Stand-in for the Unity engine's ScriptableObject.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => Create(type, null);

        // Makes the object, lets the caller fill its fields (as loading an asset does), then sends Awake and OnEnable.
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            fill?.Invoke(so);
            EngineLoop.Register(so);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }
}

// Stand-in for the Unity engine's message dispatch: finds the methods of a script by name (private too).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        static IEnumerable<Type> ScriptTypes(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                yield return t;
        }

        // The method of that name without parameters, or null.
        internal static MethodInfo Find(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out MethodInfo mi))
                return mi;
            foreach (Type t in ScriptTypes(type))
                if ((mi = t.GetMethod(name, Flags, null, Type.EmptyTypes, null)) != null)
                    break;
            return s_Cache[(type, name)] = mi;
        }

        // The method of that name that takes the value (or nothing), or null.
        internal static MethodInfo FindWithArgument(Type type, string name, object value)
        {
            foreach (Type t in ScriptTypes(type))
                foreach (MethodInfo mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name)
                        continue;
                    ParameterInfo[] ps = mi.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
                        return mi;
                }
            return null;
        }

        internal static object Call(Object target, string name)
        {
            MethodInfo mi = Find(target.GetType(), name);
            return mi == null ? null : Invoke(mi, target, null);
        }

        // SendMessage: calls the method on the script if it has one; true when it had.
        internal static bool Send(MonoBehaviour target, string name, object value)
        {
            MethodInfo mi = FindWithArgument(target.GetType(), name, value);
            if (mi == null)
                return false;
            Invoke(mi, target, mi.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }

        static object Invoke(MethodInfo mi, Object target, object[] args)
        {
            try
            {
                return mi.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }
    }
}

/*
 * Extension helpers that return a delegate's method name, a type's base type, and a socket
 * exception's error code as a string.
 */
using System;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    static class DotNetCompatibility
    {
        internal static string GetMethodName(this Delegate func)
        {
            return func.Method.Name;
        }

        internal static Type GetBaseType(this Type type)
        {
            return type.BaseType;
        }

        internal static string GetErrorCode(this SocketException e)
        {
            return e.ErrorCode.ToString();
        }
    }
}

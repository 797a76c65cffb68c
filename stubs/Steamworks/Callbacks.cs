// Stand-in for Steamworks.NET: callbacks and call results, delivered by SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    // Receives the callbacks of type T that Steam posts to the user who was active when it was created.
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> s_Registered = new List<Callback<T>>();

        private readonly SteamStandInUser m_User;
        private readonly DispatchDelegate m_Func;

        private Callback(DispatchDelegate func)
        {
            m_User = SteamStandIn.Active;
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            s_Registered.Add(callback);
            return callback;
        }

        public void Dispose()
        {
            s_Registered.Remove(this);
        }

        internal static void Dispatch(SteamStandInUser user, T param)
        {
            // A handler may create or dispose callbacks; one disposed meanwhile gets nothing.
            foreach (Callback<T> callback in s_Registered.ToArray())
            {
                if (callback.m_User == user && s_Registered.Contains(callback))
                    callback.m_Func(param);
            }
        }
    }

    // Receives the result of one asynchronous call (SteamAPICall_t).
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private static readonly Dictionary<ulong, CallResult<T>> s_Waiting = new Dictionary<ulong, CallResult<T>>();

        private APIDispatchDelegate m_Func;
        private ulong m_Call;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T> { m_Func = func };
        }

        // Waits for the given call instead of the one it waited for.
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                m_Func = func;
            Dispose();
            if (hAPICall.m_SteamAPICall == SteamCallbacks.k_uAPICallInvalid)
                return;
            m_Call = hAPICall.m_SteamAPICall;
            s_Waiting[m_Call] = this;
        }

        public void Dispose()
        {
            if (m_Call != SteamCallbacks.k_uAPICallInvalid)
            {
                s_Waiting.Remove(m_Call);
                m_Call = SteamCallbacks.k_uAPICallInvalid;
            }
        }

        internal static void Dispatch(ulong call, T param)
        {
            CallResult<T> result;
            if (s_Waiting.Remove(call, out result))
            {
                result.m_Call = SteamCallbacks.k_uAPICallInvalid;
                result.m_Func?.Invoke(param, false);
            }
        }
    }

    // The callbacks and call results posted and not yet delivered, in the order they were posted.
    internal static class SteamCallbacks
    {
        internal const ulong k_uAPICallInvalid = 0;

        private static readonly Queue<Action> s_Queue = new Queue<Action>();
        private static ulong s_LastCall = k_uAPICallInvalid;

        // Posts a callback to the given user's Callback<T>s.
        internal static void Post<T>(SteamStandInUser user, T param)
        {
            s_Queue.Enqueue(() => SteamStandIn.RunAs(user, () => Callback<T>.Dispatch(user, param)));
        }

        // Starts an asynchronous call of the active user whose result is already known; returns its handle.
        internal static SteamAPICall_t PostResult<T>(T param)
        {
            ulong call = ++s_LastCall;
            SteamStandInUser user = SteamStandIn.Active;
            s_Queue.Enqueue(() => SteamStandIn.RunAs(user, () => CallResult<T>.Dispatch(call, param)));
            return new SteamAPICall_t(call);
        }

        // Delivers what was posted before this run; what the handlers post is delivered by the next run.
        internal static void Run()
        {
            for (int count = s_Queue.Count; count > 0; count--)
                s_Queue.Dequeue()();
        }

        internal static void Clear()
        {
            s_Queue.Clear();
        }
    }
}

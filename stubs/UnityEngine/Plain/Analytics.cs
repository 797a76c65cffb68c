// Stand-in for the Unity engine's UnityEngine.Analytics. The analytics service is an outside server that is not
// reached from here: nothing is sent, and every call answers that analytics is not initialized.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
    }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId) => AnalyticsResult.NotInitialized;

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.NotInitialized;
    }
}

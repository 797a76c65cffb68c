// Stand-in for Steamworks.NET: SteamUserStats (the active user's achievements, kept in memory). The stand-in has no
// schema of the app's achievements: every name is taken, and no display attribute is known.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            SteamStandInUser user = SteamStandIn.Active;
            // Steam fetches the stats asynchronously; here they count as received before this
            // returns, so GetAchievement and SetAchievement succeed even before the
            // UserStatsReceived_t callback is handled.
            user.StatsReceived = true;
            SteamCallbacks.Post(user, new UserStatsReceived_t { m_nGameID = GameID(), m_eResult = EResult.k_EResultOK });
            return true;
        }

        // As on Steam, the achievements can be read and changed only once the stats were requested.
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            SteamStandInUser user = SteamStandIn.Active;
            pbAchieved = user.Achievements.Contains(pchName);
            return user.StatsReceived;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return "";
        }

        public static bool SetAchievement(string pchName)
        {
            SteamStandInUser user = SteamStandIn.Active;
            if (!user.StatsReceived)
                return false;
            if (user.Achievements.Add(pchName))
                user.AchievementsToStore.Add(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            SteamStandInUser user = SteamStandIn.Active;
            if (!user.StatsReceived)
                return false;
            PostStored(user);
            foreach (string name in user.AchievementsToStore)
                SteamCallbacks.Post(user, new UserAchievementStored_t { m_nGameID = GameID(), m_rgchAchievementName = name });
            user.AchievementsToStore.Clear();
            return true;
        }

        // Steam stores the reset at once.
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            SteamStandInUser user = SteamStandIn.Active;
            if (!user.StatsReceived)
                return false;
            if (bAchievementsToo)
            {
                user.Achievements.Clear();
                user.AchievementsToStore.Clear();
            }
            PostStored(user);
            return true;
        }

        private static void PostStored(SteamStandInUser user)
        {
            SteamCallbacks.Post(user, new UserStatsStored_t { m_nGameID = GameID(), m_eResult = EResult.k_EResultOK });
        }

        private static ulong GameID()
        {
            return (ulong)new CGameID(SteamUtils.GetAppID());
        }
    }

    internal partial class SteamStandInUser
    {
        public bool StatsReceived;
        public readonly HashSet<string> Achievements = new HashSet<string>();
        public readonly List<string> AchievementsToStore = new List<string>();
    }
}

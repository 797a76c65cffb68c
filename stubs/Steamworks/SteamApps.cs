// Stand-in for Steamworks.NET: SteamApps (DLC ownership: none is owned unless a test says so).
namespace Steamworks
{
    public static class SteamApps
    {
        public static bool BIsDlcInstalled(AppId_t appID)
        {
            return SteamStandIn.IsDlcInstalled(appID);
        }
    }
}

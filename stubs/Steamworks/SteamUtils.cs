// Stand-in for Steamworks.NET: SteamUtils (the app id, the language of the Steam client's UI).
namespace Steamworks
{
    public static class SteamUtils
    {
        // A fixed app id for the stand-in: Steam's public test app.
        private const uint StandInAppId = 480;

        public static AppId_t GetAppID()
        {
            return new AppId_t(StandInAppId);
        }

        public static string GetSteamUILanguage()
        {
            return SteamStandIn.UILanguage;
        }
    }
}

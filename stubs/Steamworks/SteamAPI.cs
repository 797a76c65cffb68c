// Stand-in for Steamworks.NET: SteamAPI (start, callbacks, shutdown).
namespace Steamworks
{
    public static class SteamAPI
    {
        private static bool s_Initialized;

        // The stand-in's client is always there, so the start succeeds.
        public static bool Init()
        {
            s_Initialized = true;
            return true;
        }

        public static void RunCallbacks()
        {
            if (s_Initialized)
                SteamCallbacks.Run();
        }

        public static void Shutdown()
        {
            s_Initialized = false;
            SteamCallbacks.Clear();
        }
    }
}

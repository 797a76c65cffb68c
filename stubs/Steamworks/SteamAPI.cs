// Stand-in for Steamworks.NET: SteamAPI (start, callbacks, shutdown).
namespace Steamworks
{
    public static class SteamAPI
    {
        private static bool s_Initialized;

        // The stand-in's client is always there, so the start succeeds.
        // The users of the process become known on the machine (SteamStandInShared).
        public static bool Init()
        {
            if (!s_Initialized)
                SteamStandInShared.Start();
            s_Initialized = true;
            return true;
        }

        internal static bool IsInitialized
        {
            get { return s_Initialized; }
        }

        // Delivers what changed in the users' lobbies, the packets from other processes and what was posted.
        public static void RunCallbacks()
        {
            if (!s_Initialized)
                return;
            SteamMatchmaking.PostChanges();
            SteamNetworking.TakeReceived();
            SteamCallbacks.Run();
        }

        // The users leave their lobbies and are no longer known on the machine.
        public static void Shutdown()
        {
            if (s_Initialized)
                SteamStandInShared.Stop();
            s_Initialized = false;
            SteamCallbacks.Clear();
        }
    }
}

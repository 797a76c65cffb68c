// Stand-in for Steamworks.NET: the Steam client is not on this machine. This class holds the stand-in's settings and
// the users of this process; the Steam API calls act for the active user. What Steam's servers share between users
// (who is on, lobbies) lives in a folder that the processes of this machine share (SteamStandInShared).
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
    public static class SteamStandIn
    {
        // Whether the users are logged on to Steam's servers (lobbies, lobby lists, P2P); off as on a machine
        // without internet. STEAM_STANDIN_LOGGED_ON=1 turns it on.
        public static bool LoggedOn = Environment.GetEnvironmentVariable("STEAM_STANDIN_LOGGED_ON") == "1";

        // The local user's persona name (STEAM_STANDIN_PERSONA); null takes the OS user name.
        public static string PersonaName = Environment.GetEnvironmentVariable("STEAM_STANDIN_PERSONA");

        // The local user's account number (STEAM_STANDIN_ACCOUNT); 0 takes a hash of its name.
        public static uint Account = uint.TryParse(Environment.GetEnvironmentVariable("STEAM_STANDIN_ACCOUNT"), out uint account) ? account : 0;

        // The folder that the processes of this machine share as Steam's servers (STEAM_STANDIN_DIR).
        public static string Folder = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR")
            ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "steam-standin");

        // The language of the Steam client's UI.
        public static string UILanguage = "english";

        private const uint PublicUniverse = 1;
        private const uint IndividualAccount = 1;
        private const uint DesktopInstance = 1;

        private static readonly Dictionary<ulong, SteamStandInUser> s_Users = new Dictionary<ulong, SteamStandInUser>();
        private static readonly HashSet<uint> s_InstalledDlc = new HashSet<uint>();
        private static SteamStandInUser s_Local;
        private static SteamStandInUser s_Active;

        // Adds another user to this process (e.g. a client beside the host) and returns its id.
        public static CSteamID AddUser(string personaName)
        {
            SteamStandInUser user = CreateUser(personaName, personaName, 0);
            if (SteamAPI.IsInitialized)
                SteamStandInShared.Register(user);
            return user.Id;
        }

        // The user that the Steam API calls act for; the local user unless a test switches to another one.
        public static CSteamID ActiveUser
        {
            get { return Active.Id; }
            set { s_Active = s_Users[value.m_SteamID]; }
        }

        // For tests only: no DLC is owned unless a test says so.
        public static void SetDlcInstalledForTest(AppId_t appId, bool installed)
        {
            if (installed)
                s_InstalledDlc.Add(appId.m_AppId);
            else
                s_InstalledDlc.Remove(appId.m_AppId);
        }

        internal static bool IsDlcInstalled(AppId_t appId)
        {
            return s_InstalledDlc.Contains(appId.m_AppId);
        }

        internal static SteamStandInUser Active
        {
            get { return s_Active ?? (s_Active = Local); }
        }

        // The users of this process.
        internal static IEnumerable<SteamStandInUser> Users
        {
            get
            {
                _ = Local;
                return s_Users.Values;
            }
        }

        private static SteamStandInUser Local
        {
            // The local user's id comes from the settings (or the OS user name), so that it stays the same from one run to the next.
            get { return s_Local ?? (s_Local = CreateUser(PersonaName ?? Environment.UserName, null, Account)); }
        }

        // A user of this process, or null.
        internal static SteamStandInUser Find(CSteamID id)
        {
            _ = Local; // the local user exists before any id is looked up (ids of it may come from saves)
            SteamStandInUser user;
            return s_Users.TryGetValue(id.m_SteamID, out user) ? user : null;
        }

        // Runs the action with the given user active, as a callback of that user's is delivered.
        internal static void RunAs(SteamStandInUser user, Action action)
        {
            SteamStandInUser previous = s_Active;
            s_Active = user;
            try
            {
                action();
            }
            finally
            {
                s_Active = previous;
            }
        }

        private static SteamStandInUser CreateUser(string idSource, string name, uint account)
        {
            // Without a set account, the FNV-1a hash of the name gives the account number; the next free one on a clash.
            if (account == 0)
            {
                account = 2166136261;
                foreach (byte b in Encoding.UTF8.GetBytes(idSource))
                    account = (account ^ b) * 16777619;
            }
            CSteamID id;
            while (account == 0 || s_Users.ContainsKey((id = CSteamID.Make(PublicUniverse, IndividualAccount, DesktopInstance, account)).m_SteamID))
                account++;
            SteamStandInUser user = new SteamStandInUser(id, name);
            s_Users.Add(id.m_SteamID, user);
            return user;
        }
    }

    // A user of this process; each Steam interface keeps its part of the user's state in its own file.
    internal partial class SteamStandInUser
    {
        public readonly CSteamID Id;
        private readonly string m_Name;

        public SteamStandInUser(CSteamID id, string name)
        {
            Id = id;
            m_Name = name;
        }

        // The local user's name follows the setting.
        public string Name
        {
            get { return m_Name ?? SteamStandIn.PersonaName ?? Environment.UserName; }
        }
    }
}

// Stand-in for Steamworks.NET: SteamFriends (persona names; the friends of a user are the other users up on this
// machine, SteamStandInShared; no overlay: its invite dialog invites every friend not in the lobby).
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamStandIn.Active.Name;
        }

        // The names of the users of other processes seen so far: Steam still knows a user that went.
        private static readonly Dictionary<ulong, string> s_Names = new Dictionary<ulong, string>();

        // Steam gives "" for a user it knows nothing of.
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamStandInUser user = SteamStandIn.Find(steamIDFriend);
            if (user != null)
                return user.Name;
            SteamStandInUserRecord record = SteamStandInShared.FindUser(steamIDFriend.m_SteamID);
            if (record != null)
                s_Names[record.Id] = record.Name;
            return s_Names.TryGetValue(steamIDFriend.m_SteamID, out string name) ? name : "";
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return Friends().Count;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            List<CSteamID> friends = Friends();
            return iFriend >= 0 && iFriend < friends.Count ? friends[iFriend] : CSteamID.Nil;
        }

        // A friend plays this game while it is in a lobby of it.
        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = new FriendGameInfo_t { m_steamIDLobby = SteamMatchmaking.LobbyOf(steamIDFriend.m_SteamID) };
            return pFriendGameInfo.m_steamIDLobby.IsValid();
        }

        public static EFriendRelationship GetFriendRelationship(CSteamID steamIDFriend)
        {
            return Friends().Contains(steamIDFriend) ? EFriendRelationship.k_EFriendRelationshipFriend : EFriendRelationship.k_EFriendRelationshipNone;
        }

        // The overlay's invite dialog, which lists the friends who are not in the lobby: there is no overlay to choose in,
        // so each of them is invited.
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            foreach (CSteamID friend in Friends().Where(f => SteamMatchmaking.LobbyOf(f.m_SteamID) != steamIDLobby))
                SteamMatchmaking.InviteUserToLobby(steamIDLobby, friend);
        }

        // The Steam overlay is not there: this does nothing.

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
        {
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            SteamStandIn.Active.RichPresence[pchKey] = pchValue;
            return true;
        }

        // The other users that are up on this machine, when logged on to Steam.
        private static List<CSteamID> Friends()
        {
            if (!SteamStandIn.LoggedOn || !SteamAPI.IsInitialized)
                return new List<CSteamID>();
            CSteamID self = SteamStandIn.Active.Id;
            return SteamStandInShared.AllUsers().Select(user => new CSteamID(user.Id)).Where(id => id != self).OrderBy(id => id.m_SteamID).ToList();
        }
    }

    internal partial class SteamStandInUser
    {
        public readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
    }
}

// Stand-in for Steamworks.NET: SteamFriends (persona names of the users of this process; no friends; no overlay).
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamStandIn.Active.Name;
        }

        // Steam gives "" for a user it knows nothing of.
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamStandInUser user = SteamStandIn.Find(steamIDFriend);
            return user != null ? user.Name : "";
        }

        // The stand-in's users have no friends.
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return CSteamID.Nil;
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = default(FriendGameInfo_t);
            return false;
        }

        public static EFriendRelationship GetFriendRelationship(CSteamID steamIDFriend)
        {
            return EFriendRelationship.k_EFriendRelationshipNone;
        }

        // The Steam overlay is not there: these do nothing.
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
        {
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            SteamStandIn.Active.RichPresence[pchKey] = pchValue;
            return true;
        }
    }

    internal partial class SteamStandInUser
    {
        public readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
    }
}

// Stand-in for Steamworks.NET: SteamMatchmaking (lobbies with their data, members and chat, lobby lists and the game
// server), shared by the users of this machine through SteamStandInShared. Steam's lobby servers are needed, so
// without logon the calls fail as offline. Each user of this process keeps the last state it saw of each lobby it is
// in; SteamAPI.RunCallbacks compares it with the lobby's state and posts what changed (members, data, chat, game).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        private const int MaxChatMessage = 4096;
        // A lobby id is a chat id (account type 8) with the lobby instance flags.
        private const uint ChatAccount = 8;
        private const uint LobbyInstanceFlags = 0x40000 | 0x20000;

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (!SteamStandIn.LoggedOn)
                return SteamCallbacks.PostResult(new LobbyCreated_t { m_eResult = EResult.k_EResultNoConnection });
            SteamStandInUser user = SteamStandIn.Active;
            SteamStandInLobby lobby = SteamStandInShared.Create(account => new SteamStandInLobby {
                Id = CSteamID.Make(1, ChatAccount, LobbyInstanceFlags, account).m_SteamID, Type = eLobbyType,
                MaxMembers = cMaxMembers, Owner = user.Id.m_SteamID, Members = { user.Id.m_SteamID }
            });
            SteamAPICall_t call = SteamCallbacks.PostResult(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id });
            Entered(user, lobby);
            return call;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamStandInUser user = SteamStandIn.Active;
            EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseError;
            SteamStandInLobby lobby = null;
            if (SteamStandIn.LoggedOn)
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
                lobby = SteamStandInShared.Change(steamIDLobby.m_SteamID, x =>
                {
                    if (x.Members.Contains(user.Id.m_SteamID))
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                    else if (x.Members.Count >= x.MaxMembers)
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                    else
                    {
                        x.Members.Add(user.Id.m_SteamID);
                        response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                        return true;
                    }
                    return false;
                });
            }
            if (response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
                Entered(user, lobby);
            else
                SteamCallbacks.Post(user, EnterAnswer(steamIDLobby, response));
            return SteamCallbacks.PostResult(EnterAnswer(steamIDLobby, response));
        }

        // Steam hands the lobby to another member when its owner leaves; the last one out ends it.
        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamStandInUser user = SteamStandIn.Active;
            if (!user.Lobbies.Remove(steamIDLobby.m_SteamID))
                return;
            ulong id = user.Id.m_SteamID;
            SteamStandInShared.Change(steamIDLobby.m_SteamID, lobby =>
            {
                if (!lobby.Members.Remove(id))
                    return false;
                lobby.MemberData.Remove(id);
                if (lobby.Owner == id && lobby.Members.Count > 0)
                    lobby.Owner = lobby.Members[0];
                return true;
            });
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null ? ValueOf(lobby.Data, pchKey) : "";
        }

        // Only the owner sets the lobby's data.
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            return ChangeOwned(steamIDLobby, lobby =>
            {
                if (ValueOf(lobby.Data, pchKey) == pchValue)
                    return false;
                lobby.Data[pchKey] = pchValue;
                return true;
            });
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            Dictionary<string, string> data;
            return lobby != null && lobby.MemberData.TryGetValue(steamIDUser.m_SteamID, out data) ? ValueOf(data, pchKey) : "";
        }

        // Sets the active user's own data in a lobby that it is a member of.
        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            ulong user = SteamStandIn.Active.Id.m_SteamID;
            SteamStandInShared.Change(steamIDLobby.m_SteamID, lobby =>
            {
                Dictionary<string, string> data;
                if (!lobby.Members.Contains(user))
                    return false;
                if (!lobby.MemberData.TryGetValue(user, out data))
                    lobby.MemberData.Add(user, data = new Dictionary<string, string>());
                if (ValueOf(data, pchKey) == pchValue)
                    return false;
                data[pchKey] = pchValue;
                return true;
            });
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null ? lobby.Members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null && iMember >= 0 && iMember < lobby.Members.Count ? new CSteamID(lobby.Members[iMember]) : CSteamID.Nil;
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null ? new CSteamID(lobby.Owner) : CSteamID.Nil;
        }

        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
        {
            return ChangeOwned(steamIDLobby, lobby =>
            {
                lobby.Type = eLobbyType;
                return true;
            });
        }

        // Every member, the sender too, gets the message as LobbyChatMsg_t.
        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            ulong user = SteamStandIn.Active.Id.m_SteamID;
            if (cubMsgBody < 0 || cubMsgBody > MaxChatMessage || cubMsgBody > pvMsgBody.Length)
                return false;
            bool sent = false;
            SteamStandInShared.Change(steamIDLobby.m_SteamID, lobby =>
            {
                sent = lobby.Members.Contains(user);
                if (sent)
                    lobby.Chat.Add(new SteamStandInChatEntry { Sender = user, Body = pvMsgBody.Take(cubMsgBody).ToArray() });
                return sent;
            });
            return sent;
        }

        // Copies the message into pvData (as much as fits) and gives the number of bytes copied.
        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            pSteamIDUser = CSteamID.Nil;
            peChatEntryType = default(EChatEntryType);
            if (lobby == null || iChatID < 0 || iChatID >= lobby.Chat.Count)
                return 0;
            SteamStandInChatEntry entry = lobby.Chat[iChatID];
            pSteamIDUser = new CSteamID(entry.Sender);
            peChatEntryType = EChatEntryType.k_EChatEntryTypeChatMsg;
            int count = Math.Min(entry.Body.Length, Math.Min(cubData, pvData.Length));
            Array.Copy(entry.Body, pvData, count);
            return count;
        }

        // The comparison is always equality (the only one the game asks for).
        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType)
        {
            SteamStandIn.Active.LobbyListFilters.Add(new KeyValuePair<string, string>(pchKeyToMatch, pchValueToMatch));
        }

        // The users are all on this machine: every lobby is near enough.
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
        {
        }

        // Lists the public lobbies that match the filters added since the last request; offline the list is empty.
        public static SteamAPICall_t RequestLobbyList()
        {
            SteamStandInUser user = SteamStandIn.Active;
            user.LobbyList.Clear();
            if (SteamStandIn.LoggedOn)
            {
                user.LobbyList.AddRange(SteamStandInShared.AllLobbies()
                    .Where(lobby => lobby.Type == ELobbyType.k_ELobbyTypePublic
                                    && user.LobbyListFilters.All(filter => ValueOf(lobby.Data, filter.Key) == filter.Value))
                    .Select(lobby => new CSteamID(lobby.Id)));
            }
            user.LobbyListFilters.Clear();
            return SteamCallbacks.PostResult(new LobbyMatchList_t { m_nLobbiesMatching = (uint)user.LobbyList.Count });
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            List<CSteamID> list = SteamStandIn.Active.LobbyList;
            return iLobby >= 0 && iLobby < list.Count ? list[iLobby] : CSteamID.Nil;
        }

        // Asks for a lobby's data; the answer comes as LobbyDataUpdate_t (m_bSuccess 0 when there is no such lobby).
        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            if (!SteamStandIn.LoggedOn || !steamIDLobby.IsValid())
                return false;
            SteamCallbacks.Post(SteamStandIn.Active, DataUpdate(steamIDLobby.m_SteamID, steamIDLobby.m_SteamID, Find(steamIDLobby) != null));
            return true;
        }

        // The channel on which an invite goes to a user of another process (the game's P2P channels are not negative).
        internal const int InviteChannel = -1;

        // Invites a user to a lobby the active user is in. The invite reaches the user, who accepts it as in Steam's
        // overlay: GameLobbyJoinRequested_t is posted to it.
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            SteamStandInUser user = SteamStandIn.Active;
            if (!SteamStandIn.LoggedOn || !user.Lobbies.ContainsKey(steamIDLobby.m_SteamID))
                return false;
            SteamStandInUser invitee = SteamStandIn.Find(steamIDInvitee);
            if (invitee == null)
                return SteamStandInShared.Send(steamIDInvitee.m_SteamID, new SteamStandInPacket {
                    Sender = user.Id, Channel = InviteChannel, Data = BitConverter.GetBytes(steamIDLobby.m_SteamID) });
            Invited(invitee, steamIDLobby.m_SteamID);
            return true;
        }

        internal static void Invited(SteamStandInUser invitee, ulong lobby)
        {
            SteamCallbacks.Post(invitee, new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby) });
        }

        public static void SetLobbyGameServer(CSteamID steamIDLobby, uint unGameServerIP, ushort unGameServerPort, CSteamID steamIDGameServer)
        {
            ChangeOwned(steamIDLobby, lobby =>
            {
                lobby.GameServerSet = true;
                lobby.GameServerIP = unGameServerIP;
                lobby.GameServerPort = unGameServerPort;
                lobby.GameServer = steamIDGameServer.m_SteamID;
                lobby.GameServerCount++;
                return true;
            });
        }

        public static bool GetLobbyGameServer(CSteamID steamIDLobby, out uint punGameServerIP, out ushort punGameServerPort, out CSteamID psteamIDGameServer)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            bool set = lobby != null && lobby.GameServerSet;
            punGameServerIP = set ? lobby.GameServerIP : 0;
            punGameServerPort = set ? lobby.GameServerPort : (ushort)0;
            psteamIDGameServer = set ? new CSteamID(lobby.GameServer) : CSteamID.Nil;
            return set;
        }

        // Posts to each user of this process what changed in its lobbies since it last looked.
        internal static void PostChanges()
        {
            foreach (SteamStandInUser user in SteamStandIn.Users)
                foreach (SteamStandInLobby seen in user.Lobbies.Values.ToList())
                {
                    SteamStandInLobby now = SteamStandInShared.FindLobby(seen.Id);
                    if (now == null || !now.Members.Contains(user.Id.m_SteamID))
                    {
                        user.Lobbies.Remove(seen.Id);
                        continue;
                    }
                    user.Lobbies[seen.Id] = now;
                    foreach (ulong member in seen.Members.Except(now.Members))
                        SteamCallbacks.Post(user, MemberChange(now.Id, member, EChatMemberStateChange.k_EChatMemberStateChangeLeft));
                    foreach (ulong member in now.Members.Except(seen.Members))
                        SteamCallbacks.Post(user, MemberChange(now.Id, member, EChatMemberStateChange.k_EChatMemberStateChangeEntered));
                    if (!Same(seen.Data, now.Data))
                        SteamCallbacks.Post(user, DataUpdate(now.Id, now.Id, true));
                    foreach (ulong member in now.Members)
                    {
                        Dictionary<string, string> before, after;
                        seen.MemberData.TryGetValue(member, out before);
                        now.MemberData.TryGetValue(member, out after);
                        if (!Same(before, after))
                            SteamCallbacks.Post(user, DataUpdate(now.Id, member, true));
                    }
                    for (int i = seen.Chat.Count; i < now.Chat.Count; i++)
                        SteamCallbacks.Post(user, new LobbyChatMsg_t { m_ulSteamIDLobby = now.Id, m_iChatID = (uint)i });
                    if (now.GameServerCount != seen.GameServerCount)
                        SteamCallbacks.Post(user, new LobbyGameCreated_t { m_ulSteamIDGameServer = now.GameServer });
                }
        }

        // The lobby that a user (of any process) is in, or Nil.
        internal static CSteamID LobbyOf(ulong user)
        {
            SteamStandInLobby lobby = SteamStandInShared.AllLobbies().FirstOrDefault(x => x.Members.Contains(user));
            return lobby != null ? new CSteamID(lobby.Id) : CSteamID.Nil;
        }

        private static SteamStandInLobby Find(CSteamID steamIDLobby)
        {
            return SteamStandInShared.FindLobby(steamIDLobby.m_SteamID);
        }

        private static bool ChangeOwned(CSteamID steamIDLobby, Func<SteamStandInLobby, bool> change)
        {
            ulong user = SteamStandIn.Active.Id.m_SteamID;
            bool owned = false;
            SteamStandInShared.Change(steamIDLobby.m_SteamID, lobby => (owned = lobby.Owner == user) && change(lobby));
            return owned;
        }

        private static string ValueOf(Dictionary<string, string> data, string key)
        {
            string value;
            return data.TryGetValue(key, out value) ? value : "";
        }

        private static bool Same(Dictionary<string, string> x, Dictionary<string, string> y)
        {
            x = x ?? new Dictionary<string, string>();
            y = y ?? new Dictionary<string, string>();
            return x.Count == y.Count && x.All(pair => ValueOf(y, pair.Key) == pair.Value && y.ContainsKey(pair.Key));
        }

        // The user is in the lobby: it sees it as it is now and hears of what changes from here on.
        private static void Entered(SteamStandInUser user, SteamStandInLobby lobby)
        {
            user.Lobbies[lobby.Id] = lobby;
            SteamCallbacks.Post(user, EnterAnswer(new CSteamID(lobby.Id), EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess));
        }

        private static LobbyEnter_t EnterAnswer(CSteamID steamIDLobby, EChatRoomEnterResponse response)
        {
            return new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response };
        }

        private static LobbyDataUpdate_t DataUpdate(ulong lobby, ulong member, bool success)
        {
            return new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDMember = member, m_bSuccess = (byte)(success ? 1 : 0) };
        }

        private static LobbyChatUpdate_t MemberChange(ulong lobby, ulong member, EChatMemberStateChange change)
        {
            return new LobbyChatUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDUserChanged = member, m_rgfChatMemberStateChange = (uint)change };
        }
    }

    // A lobby as Steam's servers keep it (the file of SteamStandInShared).
    internal class SteamStandInLobby
    {
        public ulong Id;
        public int MaxMembers;
        public ELobbyType Type;
        public ulong Owner;
        public List<ulong> Members = new List<ulong>();
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();
        public List<SteamStandInChatEntry> Chat = new List<SteamStandInChatEntry>();
        public bool GameServerSet;
        public uint GameServerIP;
        public ushort GameServerPort;
        public ulong GameServer;
        // How many times the game server was set (each time the members hear of it).
        public int GameServerCount;
    }

    internal class SteamStandInChatEntry
    {
        public ulong Sender;
        public byte[] Body;
    }

    internal partial class SteamStandInUser
    {
        // The string filters (key, value) for the next lobby list request, and the last list received.
        public readonly List<KeyValuePair<string, string>> LobbyListFilters = new List<KeyValuePair<string, string>>();
        public readonly List<CSteamID> LobbyList = new List<CSteamID>();
        // The lobbies this user is in, as it last saw each.
        public readonly Dictionary<ulong, SteamStandInLobby> Lobbies = new Dictionary<ulong, SteamStandInLobby>();
    }
}

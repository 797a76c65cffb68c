// Stand-in for Steamworks.NET: SteamMatchmaking (the lobbies of the users of this process: data, members, chat,
// lobby lists and the game server). Steam's lobby servers are needed, so without logon the calls fail as offline.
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

        private static readonly Dictionary<ulong, SteamStandInLobby> s_Lobbies = new Dictionary<ulong, SteamStandInLobby>();
        private static uint s_LastLobby;

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (!SteamStandIn.LoggedOn)
                return SteamCallbacks.PostResult(new LobbyCreated_t { m_eResult = EResult.k_EResultNoConnection });
            SteamStandInLobby lobby = new SteamStandInLobby(CSteamID.Make(1, ChatAccount, LobbyInstanceFlags, ++s_LastLobby), eLobbyType, cMaxMembers);
            s_Lobbies.Add(lobby.Id.m_SteamID, lobby);
            SteamAPICall_t call = SteamCallbacks.PostResult(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id.m_SteamID });
            Enter(lobby);
            return call;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (!SteamStandIn.LoggedOn)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseError;
            else if (lobby == null)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            else if (!lobby.Members.Contains(SteamStandIn.Active) && lobby.Members.Count >= lobby.MaxMembers)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;

            if (response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
                Enter(lobby);
            else
                SteamCallbacks.Post(SteamStandIn.Active, EnterAnswer(steamIDLobby, response));
            return SteamCallbacks.PostResult(EnterAnswer(steamIDLobby, response));
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            SteamStandInUser user = SteamStandIn.Active;
            if (lobby == null || !lobby.Members.Remove(user))
                return;
            lobby.MemberData.Remove(user.Id.m_SteamID);
            if (lobby.Members.Count == 0)
            {
                s_Lobbies.Remove(lobby.Id.m_SteamID);
                return;
            }
            // Steam hands the lobby to another member when its owner leaves.
            if (lobby.Owner == user)
                lobby.Owner = lobby.Members[0];
            PostToMembers(lobby, new LobbyChatUpdate_t {
                m_ulSteamIDLobby = lobby.Id.m_SteamID,
                m_ulSteamIDUserChanged = user.Id.m_SteamID,
                m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft
            });
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null ? ValueOf(lobby.Data, pchKey) : "";
        }

        // Only the owner sets the lobby's data; the members hear of a change.
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamStandInLobby lobby = OwnedLobby(steamIDLobby);
            if (lobby == null)
                return false;
            if (ValueOf(lobby.Data, pchKey) != pchValue)
            {
                lobby.Data[pchKey] = pchValue;
                PostToMembers(lobby, DataUpdate(lobby.Id, lobby.Id, true));
            }
            return true;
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
            SteamStandInLobby lobby = Find(steamIDLobby);
            SteamStandInUser user = SteamStandIn.Active;
            if (lobby == null || !lobby.Members.Contains(user))
                return;
            Dictionary<string, string> data;
            if (!lobby.MemberData.TryGetValue(user.Id.m_SteamID, out data))
                lobby.MemberData.Add(user.Id.m_SteamID, data = new Dictionary<string, string>());
            if (ValueOf(data, pchKey) != pchValue)
            {
                data[pchKey] = pchValue;
                PostToMembers(lobby, DataUpdate(lobby.Id, user.Id, true));
            }
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null ? lobby.Members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null && iMember >= 0 && iMember < lobby.Members.Count ? lobby.Members[iMember].Id : CSteamID.Nil;
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null ? lobby.Owner.Id : CSteamID.Nil;
        }

        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
        {
            SteamStandInLobby lobby = OwnedLobby(steamIDLobby);
            if (lobby == null)
                return false;
            lobby.Type = eLobbyType;
            return true;
        }

        // Every member, the sender too, gets the message as LobbyChatMsg_t.
        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            SteamStandInUser user = SteamStandIn.Active;
            if (lobby == null || !lobby.Members.Contains(user) || cubMsgBody < 0 || cubMsgBody > MaxChatMessage || cubMsgBody > pvMsgBody.Length)
                return false;
            byte[] body = new byte[cubMsgBody];
            Array.Copy(pvMsgBody, body, cubMsgBody);
            lobby.Chat.Add(new SteamStandInChatEntry { Sender = user.Id, Body = body });
            PostToMembers(lobby, new LobbyChatMsg_t { m_ulSteamIDLobby = lobby.Id.m_SteamID, m_iChatID = (uint)(lobby.Chat.Count - 1) });
            return true;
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
            pSteamIDUser = entry.Sender;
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

        // The users of this process are all on this machine: every lobby is near enough.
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
                user.LobbyList.AddRange(s_Lobbies.Values
                    .Where(lobby => lobby.Type == ELobbyType.k_ELobbyTypePublic
                                    && user.LobbyListFilters.All(filter => ValueOf(lobby.Data, filter.Key) == filter.Value))
                    .Select(lobby => lobby.Id));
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
            SteamCallbacks.Post(SteamStandIn.Active, DataUpdate(steamIDLobby, steamIDLobby, Find(steamIDLobby) != null));
            return true;
        }

        public static void SetLobbyGameServer(CSteamID steamIDLobby, uint unGameServerIP, ushort unGameServerPort, CSteamID steamIDGameServer)
        {
            SteamStandInLobby lobby = OwnedLobby(steamIDLobby);
            if (lobby == null)
                return;
            lobby.GameServerSet = true;
            lobby.GameServerIP = unGameServerIP;
            lobby.GameServerPort = unGameServerPort;
            lobby.GameServer = steamIDGameServer;
            PostToMembers(lobby, new LobbyGameCreated_t { m_ulSteamIDGameServer = steamIDGameServer.m_SteamID });
        }

        public static bool GetLobbyGameServer(CSteamID steamIDLobby, out uint punGameServerIP, out ushort punGameServerPort, out CSteamID psteamIDGameServer)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            bool set = lobby != null && lobby.GameServerSet;
            punGameServerIP = set ? lobby.GameServerIP : 0;
            punGameServerPort = set ? lobby.GameServerPort : (ushort)0;
            psteamIDGameServer = set ? lobby.GameServer : CSteamID.Nil;
            return set;
        }

        private static SteamStandInLobby Find(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby;
            return s_Lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) ? lobby : null;
        }

        private static SteamStandInLobby OwnedLobby(CSteamID steamIDLobby)
        {
            SteamStandInLobby lobby = Find(steamIDLobby);
            return lobby != null && lobby.Owner == SteamStandIn.Active ? lobby : null;
        }

        private static string ValueOf(Dictionary<string, string> data, string key)
        {
            string value;
            return data.TryGetValue(key, out value) ? value : "";
        }

        // The active user enters the lobby (the first one owns it); the other members hear of it.
        private static void Enter(SteamStandInLobby lobby)
        {
            SteamStandInUser user = SteamStandIn.Active;
            if (!lobby.Members.Contains(user))
            {
                PostToMembers(lobby, new LobbyChatUpdate_t {
                    m_ulSteamIDLobby = lobby.Id.m_SteamID,
                    m_ulSteamIDUserChanged = user.Id.m_SteamID,
                    m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered
                });
                lobby.Members.Add(user);
                if (lobby.Owner == null)
                    lobby.Owner = user;
            }
            SteamCallbacks.Post(user, EnterAnswer(lobby.Id, EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess));
        }

        private static LobbyEnter_t EnterAnswer(CSteamID steamIDLobby, EChatRoomEnterResponse response)
        {
            return new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response };
        }

        private static LobbyDataUpdate_t DataUpdate(CSteamID steamIDLobby, CSteamID member, bool success)
        {
            return new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = member.m_SteamID, m_bSuccess = (byte)(success ? 1 : 0) };
        }

        private static void PostToMembers<T>(SteamStandInLobby lobby, T param)
        {
            foreach (SteamStandInUser member in lobby.Members)
                SteamCallbacks.Post(member, param);
        }
    }

    internal class SteamStandInLobby
    {
        public readonly CSteamID Id;
        public readonly int MaxMembers;
        public ELobbyType Type;
        public SteamStandInUser Owner;
        public readonly List<SteamStandInUser> Members = new List<SteamStandInUser>();
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();
        public readonly List<SteamStandInChatEntry> Chat = new List<SteamStandInChatEntry>();
        public bool GameServerSet;
        public uint GameServerIP;
        public ushort GameServerPort;
        public CSteamID GameServer;

        public SteamStandInLobby(CSteamID id, ELobbyType type, int maxMembers)
        {
            Id = id;
            Type = type;
            MaxMembers = maxMembers;
        }
    }

    internal struct SteamStandInChatEntry
    {
        public CSteamID Sender;
        public byte[] Body;
    }

    internal partial class SteamStandInUser
    {
        // The string filters (key, value) for the next lobby list request, and the last list received.
        public readonly List<KeyValuePair<string, string>> LobbyListFilters = new List<KeyValuePair<string, string>>();
        public readonly List<CSteamID> LobbyList = new List<CSteamID>();
    }
}

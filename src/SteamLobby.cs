/*
 * Wraps Steamworks matchmaking for one local player. It creates, joins and leaves a lobby, lists
 * lobbies three ways (filtered search, lobbies of immediate friends, recently visited ids), and
 * tracks members, ready flags and chat in the current lobby. Each public request registers a Steam
 * Callback or CallResult and stores the caller's continuation in a OneShotAction. The Steam
 * handler then updates State, ID, List or Members, disposes its own registration and fires the
 * continuation once. All three listing paths write the same List, and the invite path runs
 * JoinInvitedLobby, then a lobby data request, CanConnectTo, Join and finally OnLobbyEnter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Random = UnityEngine.Random;

public class SteamLobby
{
    /// <summary>
    /// Starts as NoLobby. Create and Join move it to CreatingLobby or JoiningLobby. It becomes
    /// InLobby only on a successful create or enter result, and returns to NoLobby on a failed
    /// result or Leave.
    /// </summary>
    public LobbyState State { get; private set; }
    /// <summary>
    /// Assigned by callers and written to the lobby's "server_ip" data inside OnLobbyCreated, so it
    /// must hold the right value before the create result arrives.
    /// </summary>
    public string IP { get; set; }
    /// <summary>
    /// CSteamID.Nil until a lobby is created or entered. Leave does not reset it, so it keeps the
    /// last lobby's id afterwards.
    /// </summary>
    public CSteamID ID { get; private set; }
    /// <summary>
    /// Replaced wholesale by whichever listing ran last; each entry comes from GetInfo.
    /// </summary>
    public LobbyInfo[] List { get; private set; }
    public LobbyMember[] Members { get; private set; }
    public bool InLobby => State == LobbyState.InLobby;
    /// <summary>
    /// Asks Steam on every read instead of caching, so it follows ownership changes.
    /// </summary>
    public CSteamID OwnerID => SteamMatchmaking.GetLobbyOwner(ID);
    public NetManager.HostNewConfig HostConfig { get; private set; }
    public NetManager.ClientConfig ClientConfig { get; private set; }

    /// <summary>
    /// Every event starts with an empty delegate so Invoke never meets null. Leave resets
    /// MemberJoined and MemberLeft to no-ops, which drops their subscribers, while the other events
    /// keep theirs.
    /// </summary>
    public event Action<CSteamID> MemberJoined = delegate { };
    public event Action<CSteamID, uint> MemberLeft = delegate { };
    public event Action LobbyMembersUpdated = delegate { };
    public event Action<CSteamID, string> ChatMessageReceived = delegate { };
    public event Action<CSteamID> WasKicked = delegate { };
    public event Action<CSteamID> HostLeft = delegate { };

    /// <summary>
    /// Each slot holds the continuation of one pending request and is emptied when invoked, so a
    /// repeated Steam result cannot run the same continuation twice.
    /// </summary>
    private readonly OneShotAction m_RecentsLobbyListUserCallback = new OneShotAction();
    private readonly OneShotAction<bool> m_LobbyListUserCallback = new OneShotAction<bool>();
    private readonly OneShotAction m_FriendsLobbyListUserCallback = new OneShotAction();
    private readonly OneShotAction m_LobbyEnteredUserCallback = new OneShotAction();
    private readonly OneShotAction<EResult> m_LobbyCreatedUserCallback = new OneShotAction<EResult>();
    private readonly OneShotAction m_GameCreatedUserCallback = new OneShotAction();

    /// <summary>
    /// A plain delegate, not one-shot: the same action is handed to Join for every accepted invite
    /// until unsubscribed.
    /// </summary>
    private Action m_LobbyJoinRequestedUserCallback = delegate { };

    private string m_LobbyName;

    /// <summary>
    /// These registrations stay live until disposed through ClearCallback. The three
    /// LobbyDataUpdate_t registrations each receive every lobby data update, so each handler
    /// filters or counts on its own.
    /// </summary>
    private Callback<GameLobbyJoinRequested_t> m_LobbyJoinRequestedCallback;
    private Callback<LobbyChatUpdate_t> m_LobbyUpdateCallback;
    private Callback<LobbyDataUpdate_t> m_InviteLobbyDataUpdatedCallback;

    private Callback<LobbyChatMsg_t> m_ChatMessageCallback;
    private Callback<LobbyEnter_t> m_LobbyEnterCallback;
    private Callback<LobbyGameCreated_t> m_GameCreatedCallback;

    private Callback<LobbyDataUpdate_t> m_FriendsLobbyDataUpdatedCallback;
    private Callback<LobbyDataUpdate_t> m_RecentsLobbyDataUpdatedCallback;
    private Callback<LobbyDataUpdate_t> m_MyLobbyDataUpdatedCallback;
    private CallResult<LobbyCreated_t> m_LobbyCreatedCallback;
    private CallResult<LobbyMatchList_t> m_LobbyListCallback;

    /// <summary>
    /// Replies still expected by the friends and recents listings. A listing completes when
    /// List.Length equals the count, and every rejected or duplicate reply decrements it.
    /// </summary>
    private int m_FriendsLobbyCount;
    private int m_RecentsLobbyCount;

    /// <summary>
    /// Filled by GetInfo from the lobby data keys that OnLobbyCreated writes.
    /// </summary>
    public struct LobbyInfo
    {
        public CSteamID ID;
        public string Name;
        public string Password;
        public string IP;
        public string HostName;
        public int PlayersCount;
        public GameMode GameMode;
        public RegionMM Region;
        public bool FriendlyFire;
    }

    /// <summary>
    /// IsReady is parsed from the member's "ready" data, which OnLobbyEnter sets as "true" or
    /// "false".
    /// </summary>
    public struct LobbyMember
    {
        public CSteamID ID;
        public string Name;
        public bool IsReady;
    }

    public SteamLobby() {
        State = LobbyState.NoLobby;
        ID = CSteamID.Nil;
        List = new LobbyInfo[] { };
        Members = new LobbyMember[] { };
    }

    /// <summary>
    /// The null check makes repeated calls, or calls for a never-created registration, harmless.
    /// Nulling through ref lets later code test the field.
    /// </summary>
    private void ClearCallback<T>(ref Callback<T> callback) {
        if (callback != null) {
            callback.Dispose();
            callback = null;
        }
    }

    private void ClearCallback<T>(ref CallResult<T> callResult) {
        if (callResult != null) {
            callResult.Dispose();
            callResult = null;
        }
    }

    /// <summary>
    /// Rebuilds Members by index from the current lobby. Convert.ToBoolean throws for any "ready"
    /// text other than true or false (in any case). The empty catch then leaves Members as it was
    /// and skips LobbyMembersUpdated.
    /// </summary>
    private void UpdateLobbyMembers() {
        try {
            Members = Enumerable.Range(0, SteamMatchmaking.GetNumLobbyMembers(ID))
                                .Select(x => SteamMatchmaking.GetLobbyMemberByIndex(ID, x))
                                .Select(x => new LobbyMember {
                                    ID = x,
                                    Name = SteamFriends.GetFriendPersonaName(x),
                                    IsReady = Convert.ToBoolean(SteamMatchmaking.GetLobbyMemberData(ID, x, "ready"))
                                })
                                .ToArray();
            LobbyMembersUpdated();
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Lobby indexes from GetLobbyByIndex are read inside this handler, right after the list
    /// result. A failure empties List. The CallResult is disposed before the continuation receives
    /// the success flag.
    /// </summary>
    private void OnLobbyList(LobbyMatchList_t matchList, bool failure) {
        if (!failure) {
            List = Enumerable.Range(0, (int) matchList.m_nLobbiesMatching)
                             .Select(x => SteamMatchmaking.GetLobbyByIndex(x))
                             .Select(x => GetInfo(x))
                             .ToArray();
        }
        else {
            List = new LobbyInfo[] { };
            Debug.Log("[STEAM] Failed to list matches");
        }

        ClearCallback(ref m_LobbyListCallback);

        m_LobbyListUserCallback.Invoke(!failure);
    }
    
    /// <summary>
    /// Returns each enum value whose bits overlap the flag word; used only for the log line. For
    /// example, a word with both the Entered and Left bits set yields both names.
    /// </summary>
    private static EChatMemberStateChange[] GetFlags(uint flags) {
        List<EChatMemberStateChange> ret = new List<EChatMemberStateChange>();
        foreach (EChatMemberStateChange value in Enum.GetValues(typeof(EChatMemberStateChange))) {
            if ((flags & (uint) value) != 0) {
                ret.Add(value);
            }
        }
        return ret.ToArray();
    }

    private void OnLobbyUpdate(LobbyChatUpdate_t update) {
        Debug.LogFormat("[STEAM] LobbyChatUpdate -- member: {0}; events: {1}; lobby: {2}",
            SteamFriends.GetFriendPersonaName((CSteamID) update.m_ulSteamIDUserChanged),
            String.Join(", ", Array.ConvertAll(GetFlags(update.m_rgfChatMemberStateChange), x => x.ToString())),
            update.m_ulSteamIDLobby);

        // This registration receives chat updates whatever their lobby, so ones not matching ID
        // are logged and dropped before Members is touched.
        if (update.m_ulSteamIDLobby != ID.m_SteamID) {
            Debug.LogErrorFormat("[STEAM] Received LobbyChatUpdate for lobby {0} while being in lobby {1}! Seems like your SteamLobby state does not match the actual Steamworks state.",
                update.m_ulSteamIDLobby, ID.m_SteamID);
            return;
        }

        // Members is refreshed first so the join and leave handlers already see the new member
        // list.
        UpdateLobbyMembers();
        
        // A member joined the lobby
        if ((update.m_rgfChatMemberStateChange & (uint) EChatMemberStateChange.k_EChatMemberStateChangeEntered) != 0) {
            MemberJoined.Invoke((CSteamID) update.m_ulSteamIDUserChanged);
        }

        // A member left the lobby
        if ((update.m_rgfChatMemberStateChange & ~((uint) EChatMemberStateChange.k_EChatMemberStateChangeEntered)) != 0) {
            MemberLeft.Invoke((CSteamID) update.m_ulSteamIDUserChanged, update.m_rgfChatMemberStateChange);
        }
    }

    /// <summary>
    /// Handles the enter that follows Join and also the one that follows Create, which registers
    /// this too. On a failed response it reverts to NoLobby, disposes only the enter registration,
    /// and the entered continuation is not called.
    /// </summary>
    private void OnLobbyEnter(LobbyEnter_t enter) {
        if (enter.m_EChatRoomEnterResponse != (uint) EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) {
            Debug.Log($"[STEAM] Could not enter lobby {enter.m_ulSteamIDLobby}: {(EChatRoomEnterResponse) enter.m_EChatRoomEnterResponse}");
            State = LobbyState.NoLobby;
            ClearCallback(ref m_LobbyEnterCallback);
            return;
        }
        State = LobbyState.InLobby;
        ID = new CSteamID(enter.m_ulSteamIDLobby);
        
        // Watches data changes of the current lobby, including member "ready" values, until Leave
        // disposes it.
        m_MyLobbyDataUpdatedCallback = Callback<LobbyDataUpdate_t>.Create(OnMyLobbyDataUpdated);
        
        Debug.Log($"[STEAM] Entered lobby {ID}");

        // The owner marks itself ready and a joiner starts not ready. The strings are parsed back
        // by UpdateLobbyMembers.
        if(SteamUser.GetSteamID() == SteamMatchmaking.GetLobbyOwner(ID)) 
            SteamMatchmaking.SetLobbyMemberData(ID, "ready", "true");
        else                
            SteamMatchmaking.SetLobbyMemberData(ID, "ready", "false");
        
        

        UpdateLobbyMembers();

        // Disposed after success so a later enter event is not handled as this one.
        ClearCallback(ref m_LobbyEnterCallback);

        // Membership and chat listeners exist only while in a lobby; Leave disposes both.
        m_LobbyUpdateCallback = Callback<LobbyChatUpdate_t>.Create(OnLobbyUpdate);
        m_ChatMessageCallback = Callback<LobbyChatMsg_t>.Create(OnChatMessage);

        m_LobbyEnteredUserCallback.Invoke();
    }

    /// <summary>
    /// Any message containing "/" is treated as a command and never reaches ChatMessageReceived. A
    /// command has the form tag_id, for example "/kick_12345" splits into "/kick" and "12345" and
    /// raises WasKicked for id 12345. It is honoured only when the sender is the current owner;
    /// anything else is dropped silently.
    /// </summary>
    private void OnChatMessage(LobbyChatMsg_t msg)
    {
        CSteamID sender = new CSteamID();
        byte[] data = new byte[4096];
        EChatEntryType type;
        CSteamID lobbyID = (CSteamID)msg.m_ulSteamIDLobby;
        // The returned length is not used: the whole 4096-byte buffer is decoded next.
        SteamMatchmaking.GetLobbyChatEntry(lobbyID, (int)msg.m_iChatID, out sender, data, data.Length, out type);

        // Removing NUL characters strips the zero padding left after the message in the fixed
        // buffer.
        string str = System.Text.Encoding.UTF8.GetString(data).Replace(Convert.ToChar(0).ToString(), "");

        if (str.Contains("/"))
        {
            try
            {
                // Segments after the second are ignored. A non-numeric id makes Convert.ToUInt64
                // throw, and the empty catch drops the message.
                string[] dataPair = str.Split('_');

                bool fromOwner = sender == SteamMatchmaking.GetLobbyOwner(lobbyID);

                if (dataPair.Length > 1 && fromOwner)
                {
                    string tag = dataPair[0];
                    string id = dataPair[1];

                    if (tag == "/kick")
                    {
                        CSteamID steamIDKicked = new CSteamID(Convert.ToUInt64(id));
                        WasKicked.Invoke(steamIDKicked);

                    }
                    else if (tag == "/hostleft")
                    {
                        CSteamID steamIDHost = new CSteamID(Convert.ToUInt64(id));
                        HostLeft.Invoke(steamIDHost);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        else
        {
            ChatMessageReceived.Invoke(sender, str);
        }

    }

    /// <summary>
    /// Ignores failed updates and updates for other lobbies, such as those requested by the
    /// listings. Any other change, lobby or member data, triggers a full Members rebuild.
    /// </summary>
    private void OnMyLobbyDataUpdated(LobbyDataUpdate_t result)
    {
        CSteamID lobbyID = new CSteamID(result.m_ulSteamIDLobby);

        if (!Convert.ToBoolean(result.m_bSuccess) || lobbyID != ID)
            return;

        UpdateLobbyMembers();
    }

    /// <summary>
    /// The failure flag is not read; only the result code decides. On success it writes the keys
    /// that GetInfo and CanConnectTo read back. "lobby_type" holds the ServerVisibility name that
    /// CanConnectTo matches against, and "version" is what listings filter on.
    /// </summary>
    private void OnLobbyCreated(LobbyCreated_t result, bool failure) {

        if (result.m_eResult == EResult.k_EResultOK) {
            Debug.Log("[STEAM] Lobby was created");
            State = LobbyState.InLobby;
            ID = new CSteamID(result.m_ulSteamIDLobby);
            
            SteamMatchmaking.SetLobbyData(ID, "lobby_type", HostConfig.GameInfo.ServerVisibility.ToString());
            SteamMatchmaking.SetLobbyData(ID, "name", m_LobbyName);
            SteamMatchmaking.SetLobbyData(ID, "password", HostConfig.GameInfo.ServerPassword);
            SteamMatchmaking.SetLobbyData(ID, "host_name", SteamFriends.GetPersonaName());
            SteamMatchmaking.SetLobbyData(ID, "version", Application.version);
            SteamMatchmaking.SetLobbyData(ID, "server_ip", IP);
            SteamMatchmaking.SetLobbyData(ID, "game_mode", HostConfig.GameInfo.GameMode.ToString());
            SteamMatchmaking.SetLobbyData(ID, "friendly_fire", HostConfig.GameInfo.FriendlyFire.ToString());
            SteamMatchmaking.SetLobbyData(ID, "region", HostConfig.GameInfo.Region.ToString());
        }
        else {
            Debug.LogError("[STEAM] Lobby was not created, reason: " + result.m_eResult);
            State = LobbyState.NoLobby;
        }

        // The CallResult is disposed and the continuation gets the result code whether or not
        // creation succeeded.
        ClearCallback(ref m_LobbyCreatedCallback);

        m_LobbyCreatedUserCallback.Invoke(result.m_eResult);
    }

    /// <summary>
    /// Disposing first means only the first game-created notice is handled after
    /// CreateGameServerCallback.
    /// </summary>
    private void OnGameCreated(LobbyGameCreated_t result) {
        ClearCallback(ref m_GameCreatedCallback);

        CSteamID hostID = new CSteamID(result.m_ulSteamIDGameServer);

        Debug.Log("[STEAM] Game is created, host is " + SteamFriends.GetFriendPersonaName(hostID));

        m_GameCreatedUserCallback.Invoke();
    }

    /// <summary>
    /// Gets the list of active lobbies of current game
    /// </summary>
    /// <param name="callback">Indicates whether the list request was a success</param>
    public void ListLobbies(Action<bool> callback, Action setFilters = null) {
        if (SteamManager.Initialized) {
            SteamMatchmaking.AddRequestLobbyListStringFilter("version", Application.version, ELobbyComparison.k_ELobbyComparisonEqual);

            if (setFilters != null) {
                setFilters.Invoke();
            }

            m_LobbyListUserCallback.Set(callback);
            m_LobbyListCallback = CallResult<LobbyMatchList_t>.Create(OnLobbyList);
            m_LobbyListCallback.Set(SteamMatchmaking.RequestLobbyList(), OnLobbyList);
        }
        else {
            Debug.LogWarning("[STEAM] Trying to list matches, but steamworks is not initialized");
            List = new LobbyInfo[] { };
            callback.Invoke(false);
        }
    }

    /// <summary>
    /// Gets the list of friends active lobbies of current game.
    /// </summary>
    public void ListFriendsLobbies(Action callback) {
        if (SteamManager.Initialized) {
            m_FriendsLobbyCount = 0;
            List = new LobbyInfo[] { };

            m_FriendsLobbyListUserCallback.Set(callback);

            int friendsCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

            m_FriendsLobbyDataUpdatedCallback = Callback<LobbyDataUpdate_t>.Create(OnFriendsLobbyDataUpdated);

            for (int i = 0; i < friendsCount; ++i) {
                FriendGameInfo_t info;
                if (SteamFriends.GetFriendGamePlayed(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate), out info)
                    && info.m_steamIDLobby.IsValid()) {
                    m_FriendsLobbyCount++;
                    SteamMatchmaking.RequestLobbyData(info.m_steamIDLobby);
                }
            }
            // With no friend lobbies the continuation fires immediately and the data registration
            // is disposed.
            if (m_FriendsLobbyCount == 0) {
                m_FriendsLobbyListUserCallback.Invoke();
                ClearFriendsLobbies();
            }
        }
        else {
            Debug.LogWarning("[STEAM] Trying to list matches, but steamworks is not initialized");
            List = new LobbyInfo[] { };
        }
    }
    /// <summary>
    /// Can also be called by owners of the listing to abandon it before completion.
    /// </summary>
    public void ClearFriendsLobbies()
    {
        ClearCallback(ref m_FriendsLobbyDataUpdatedCallback);
        m_FriendsLobbyCount = 0;
    }

    /// <summary>
    /// Every LobbyDataUpdate_t received while the registration exists comes here, and m_bSuccess is
    /// not checked.
    /// </summary>
    private void OnFriendsLobbyDataUpdated(LobbyDataUpdate_t result) {

        List<LobbyInfo> lobbies = List.ToList();

        CSteamID lobbyID = new CSteamID(result.m_ulSteamIDLobby);

        // FirstOrDefault on a struct list returns default(LobbyInfo) when nothing matches, so this
        // test means the lobby is not in List yet.
        if (lobbies.FirstOrDefault(l => l.ID == lobbyID).Equals(default(LobbyInfo)))
        {
            if (CanConnectTo(lobbyID))
                lobbies.Add(GetInfo(lobbyID));
            else    
                m_FriendsLobbyCount--;
        }
        else
        {
            m_FriendsLobbyCount--;
        }

        List = lobbies.ToArray();
        // Each reply either grows List or shrinks the count, so equality means every requested
        // lobby has been accounted for.
        if (List.Length == m_FriendsLobbyCount) {
            m_FriendsLobbyListUserCallback.Invoke();
            ClearFriendsLobbies();
        }

    }
/// <summary>
/// Ищем лобби в которые мы заходили ранее
/// </summary>
/// <param name="callback"></param>
    public void ListRecentLobbies(List<CSteamID> lobbies, Action callback) {
        if (SteamManager.Initialized) {
            List = new LobbyInfo[] { };
            const int size = 10;
            m_RecentsLobbyListUserCallback.Set(callback);

            m_RecentsLobbyDataUpdatedCallback = Callback<LobbyDataUpdate_t>.Create(OnRecentsLobbyDataUpdated);

            if (lobbies.Count > size) {
                // Skip plus ToList builds a new list, so the caller's list is left as it was.
                lobbies = lobbies.Skip(lobbies.Count - size).ToList();
            }

            m_RecentsLobbyCount = lobbies.Count;

            if (lobbies.Count > 0) {
                foreach (CSteamID id in lobbies) {
                    SteamMatchmaking.RequestLobbyData(id);
                }
            }
            else {
                m_RecentsLobbyListUserCallback.Invoke();
                ClearRecentLobbies();
            }
        }
        else {
            Debug.LogWarning("[STEAM] Trying to list matches, but steamworks is not initialized");
            List = new LobbyInfo[] { };
        }
    }
    
    public void ClearRecentLobbies()
    {
        ClearCallback(ref m_RecentsLobbyDataUpdatedCallback);
        m_RecentsLobbyCount = 0;
    }

    private void OnRecentsLobbyDataUpdated(LobbyDataUpdate_t result) {

        if (result.m_bSuccess == 1) {
            List<LobbyInfo> lobbies = List.ToList();

            CSteamID lobbyID = new CSteamID(result.m_ulSteamIDLobby);

            if (lobbies.FirstOrDefault(l => l.ID == lobbyID).Equals(default(LobbyInfo)))
            {
                if (CanConnectTo(lobbyID))
                    lobbies.Add(GetInfo(lobbyID));
                else    
                    m_RecentsLobbyCount--;
            }
            else
            {
                m_RecentsLobbyCount--;
            }
    
            List = lobbies.ToArray();
        }
        else {
            m_RecentsLobbyCount--;
        }

        if (List.Length == m_RecentsLobbyCount) {
            m_RecentsLobbyListUserCallback.Invoke();
            ClearRecentLobbies();
        }
    }

    /// <summary>
    /// Check if lobby can be connected to. Will return false if:
    /// - Lobby owner can not be found
    /// - Lobby is full
    /// - Lobby has different version of game
    /// </summary>
    /// <param name="lobbyID">Steam ID of the lobby to check</param>
    /// <returns>Whether the lobby can be connected to or not</returns>
    private bool CanConnectTo(CSteamID lobbyID) {
        string lobbyType = SteamMatchmaking.GetLobbyData(lobbyID, "lobby_type");

        if (String.IsNullOrEmpty(lobbyType)) {
            // lobby is irrelevant so we do not ignore it
            return true;
        }

        CSteamID hostID;
        GetGameServer(lobbyID, out hostID);

        if (hostID == CSteamID.Nil) {
            hostID = SteamMatchmaking.GetLobbyOwner(lobbyID);
            if (hostID == CSteamID.Nil) {
                return false;
            }
        }

        bool isFull = SteamMatchmaking.GetNumLobbyMembers(lobbyID) >= 8;

        EFriendRelationship relationship = SteamFriends.GetFriendRelationship(hostID);
        bool hostIsFriend = relationship == EFriendRelationship.k_EFriendRelationshipFriend
                                    || relationship == EFriendRelationship.k_EFriendRelationshipIgnoredFriend;

        bool isPrivate = lobbyType == ServerVisibility.Private.ToString();
        bool friendsOnly = lobbyType == ServerVisibility.Friends.ToString();
        bool isPublic = lobbyType == ServerVisibility.Public.ToString();

        bool sameVersion = SteamMatchmaking.GetLobbyData(lobbyID, "version") == Application.version;

        if (isPrivate) {
            return false;
        }

        return ((friendsOnly && hostIsFriend) || isPublic) && sameVersion && !isFull;
    }
    
    /// <summary>
    /// Registers both the create result and the enter callback, since Steam also enters the creator
    /// into the new lobby. A visibility not matched by the switch requests no lobby, leaving State
    /// at CreatingLobby with the callback never fired.
    /// </summary>
    public void Create(string name, NetManager.HostNewConfig hostConfig, Action<EResult> callback) {
        HostConfig = hostConfig;
        State = LobbyState.CreatingLobby;
        m_LobbyName = name;

        m_LobbyCreatedCallback = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        m_LobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
        m_LobbyCreatedUserCallback.Set(callback);

        switch (hostConfig.GameInfo.ServerVisibility) {
            case ServerVisibility.Private:
                m_LobbyCreatedCallback.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, 8), OnLobbyCreated);
                break;
            case ServerVisibility.Friends:
                m_LobbyCreatedCallback.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 8), OnLobbyCreated);
                break;
            case ServerVisibility.Public:
                m_LobbyCreatedCallback.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 8), OnLobbyCreated);
                break;
        }
    }

    /// <summary>
    /// The outcome arrives in OnLobbyEnter, and the callback runs only on a successful enter.
    /// </summary>
    public void Join(CSteamID lobbyId, NetManager.ClientConfig config, Action callback) {
        ClientConfig = config;
        State = LobbyState.JoiningLobby;
        m_LobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
        m_LobbyEnteredUserCallback.Set(callback);

        SteamMatchmaking.JoinLobby(lobbyId);
    }

    /// <summary>
    /// Make Steam Manager leave lobby.
    /// </summary>
    public void Leave() {
        Debug.Log("[STEAM] Manually left lobby " + ID.m_SteamID);
        SteamMatchmaking.LeaveLobby(ID);

        State = LobbyState.NoLobby;
        Members = new LobbyMember[] { };

        ClearCallback(ref m_LobbyCreatedCallback);
        ClearCallback(ref m_LobbyEnterCallback);
        ClearCallback(ref m_LobbyListCallback);
        ClearCallback(ref m_GameCreatedCallback);

        ClearCallback(ref m_LobbyUpdateCallback);
        ClearCallback(ref m_MyLobbyDataUpdatedCallback);
        ClearCallback(ref m_ChatMessageCallback);
        ClearCallback(ref m_InviteLobbyDataUpdatedCallback);

        ClearCallback(ref m_InviteLobbyDataUpdatedCallback);

        m_LobbyCreatedUserCallback.Set(null);
        m_LobbyEnteredUserCallback.Set(null);
        m_GameCreatedUserCallback.Set(null);
        m_RecentsLobbyListUserCallback.Set(null);
        m_LobbyListUserCallback.Set(null);
        m_FriendsLobbyListUserCallback.Set(null);

        MemberJoined = a => { };
        MemberLeft = (a, b) => { };
    }

    /// <summary>
    /// Gets game server SteamID of the current lobby and returns true if it was received.
    /// Can be used to get game server SteamID right after joining the game.
    /// Host can use SetGameServer method to set current lobby game server (or let Steam automatically set it)
    /// </summary>
    public bool GetGameServer(out CSteamID hostID) {
        hostID = CSteamID.Nil;
        uint ip;
        ushort port;

        return SteamMatchmaking.GetLobbyGameServer(ID, out ip, out port, out hostID) && hostID != CSteamID.Nil;
    }


    /// <summary>
    /// CanConnectTo ignores the return value and relies on hostID staying Nil when nothing is set.
    /// </summary>
    public bool GetGameServer(CSteamID lobbyID, out CSteamID hostID)
    {
        hostID = CSteamID.Nil;
        uint ip;
        ushort port;

        
        return SteamMatchmaking.GetLobbyGameServer(lobbyID, out ip, out port, out hostID) && hostID != CSteamID.Nil;
    }


    /// <summary>
    /// Sets current lobby game server for clients to get with GetGameServer method, when joining the lobby over Steam Matchmaking.
    /// If set to nil or not set at all, then clients can only get the host ID (and IP address on server)
    /// when a Steam Friend is sending invite to them.
    /// </summary>
    public void SetGameServer(CSteamID hostID) {
        SteamMatchmaking.SetLobbyGameServer(ID, 0, 0, hostID);
    }

    /// <summary>
    /// If a game server is already recorded, the callback runs synchronously. Otherwise it waits
    /// for the first game-created notice through OnGameCreated.
    /// </summary>
    public void CreateGameServerCallback(Action callback) {
        CSteamID hostID;
        if (GetGameServer(out hostID)) {
            Debug.Log("[STEAM] Game server is already created");

            callback();

            return;
        }

        Debug.Log("[STEAM] Waiting for game server");

        m_GameCreatedCallback = Callback<LobbyGameCreated_t>.Create(OnGameCreated);
        m_GameCreatedUserCallback.Set(callback);
    }

    /// <summary>
    /// Always false outside a lobby, even if Members still holds entries.
    /// </summary>
    public bool IsLobbyMember(CSteamID user) {
        return InLobby && Array.Exists(Members, x => x.ID == user);
    }

    /// <summary>
    /// Any exception yields default(LobbyInfo), for example a "friendly_fire" value
    /// Convert.ToBoolean cannot parse. That default's ID would then not match the lobby in the
    /// listings' duplicate test.
    /// </summary>
    private LobbyInfo GetInfo(CSteamID id) {
        try
        {
            return new LobbyInfo {
                ID = id,
                Name = SteamMatchmaking.GetLobbyData(id, "name"),
                Password = SteamMatchmaking.GetLobbyData(id, "password"),
                HostName = SteamMatchmaking.GetLobbyData(id, "host_name"),
                PlayersCount = SteamMatchmaking.GetNumLobbyMembers(id),
                IP = SteamMatchmaking.GetLobbyData(id, "server_ip"),
                GameMode = SteamMatchmaking.GetLobbyData(id, "game_mode").TryParseEnum<GameMode>(),
                Region = SteamMatchmaking.GetLobbyData(id, "region").TryParseEnum<RegionMM>(),
                FriendlyFire = Convert.ToBoolean(SteamMatchmaking.GetLobbyData(id, "friendly_fire"))
            };
        }
        catch (Exception)
        {
            return new LobbyInfo();
        }

    }

    /// <summary>
    /// Подписываемся на камбек приглашения/Присоединения в игру
    /// </summary>
    public void SubscribeInviteGameCallback(Action callback) {
        m_LobbyJoinRequestedCallback = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequested);
        m_LobbyJoinRequestedUserCallback = callback;
    }

    /// <summary>
    /// After this, JoinInvitedLobby still works when called directly but passes no continuation to
    /// Join.
    /// </summary>
    public void UnsubscribeInviteGameCallback() {
        ClearCallback(ref m_LobbyJoinRequestedCallback);
        m_LobbyJoinRequestedUserCallback = null;
    }

    private void OnLobbyJoinRequested(GameLobbyJoinRequested_t request) {
        JoinInvitedLobby(request.m_steamIDLobby);
    }

    /// <summary>
    /// Leaves any current lobby first, then waits for the target's lobby data before judging
    /// whether it can be joined.
    /// </summary>
    public void JoinInvitedLobby(CSteamID lobbyID) {
        Debug.Log("[INVITE FRIEND] JoinInvitedLobby. InLobby: " + InLobby);

        if (InLobby) {
            Leave();
        }

        m_InviteLobbyDataUpdatedCallback = Callback<LobbyDataUpdate_t>.Create(OnInviteLobbyDataUpdated);
        SteamMatchmaking.RequestLobbyData(lobbyID);
    }

    /// <summary>
    /// The registration is disposed immediately, so only the first data update after the request is
    /// handled.
    /// </summary>
    private void OnInviteLobbyDataUpdated(LobbyDataUpdate_t result) {
        Debug.LogFormat("[INVITE FRIEND] OnInviteLobbyDataUpdated. Success:{0}", result.m_bSuccess);
        ClearCallback(ref m_InviteLobbyDataUpdatedCallback);

        CSteamID lobbyID = (CSteamID) result.m_ulSteamIDLobby;

        if (!CanConnectTo(lobbyID)) {
            Debug.Log("[INVITE FRIEND] OnInviteLobbyDataUpdated. CanConnect:false");
            return;
        }
        LobbyInfo lobbyInfo = GetInfo(lobbyID);
        
        Transport.SteamMatchInfoSnapshot matchInfo = new Transport.SteamMatchInfoSnapshot(lobbyInfo.ID, 
                        lobbyInfo.Name, 
                        lobbyInfo.Password,
                        lobbyInfo.HostName,
                        lobbyInfo.PlayersCount,
                        lobbyInfo.FriendlyFire, lobbyInfo.GameMode, lobbyInfo.Region, 0);
        
        Transport.PlayerId playerId = new Transport.PlayerId(Steamworks.SteamUser.GetSteamID());
        // Builds the client configuration from the lobby snapshot and the local player's Steam id,
        // then Join stores it again.
        ClientConfig = new NetManager.ClientConfig(new Transport.SteamClientDirections(this, matchInfo), (string)playerId, playerId.ToNickname());
        
        Debug.Log("[INVITE FRIEND] OnInviteLobbyDataUpdated. Match:" + matchInfo);
        Debug.Log("[INVITE FRIEND] OnInviteLobbyDataUpdated. ClientConfig:" + ClientConfig);

        Join(lobbyID, ClientConfig, m_LobbyJoinRequestedUserCallback);
    }

    /// <summary>
    /// Calls action at most once
    /// </summary>
    private class OneShotAction {
        private Action m_Action;

        public void Set(Action action) {
            m_Action = action;
        }

        public void Invoke() {
            if (m_Action != null) {
                Action action = m_Action;
                m_Action = null;
                action();
            }
        }
    }

    /// <summary>
    /// Same one-shot rule as OneShotAction, for actions that take one argument.
    /// </summary>
    private class OneShotAction<T> {
        private Action<T> m_Action;

        public void Set(Action<T> action) {
            m_Action = action;
        }

        public void Invoke(T arg) {
            if (m_Action != null) {
                Action<T> action = m_Action;
                m_Action = null;
                action(arg);
            }
        }
    }
}

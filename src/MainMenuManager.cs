/*
 * Drives the main menu's networking. It builds host or client start configurations, hands them to
 * a shared SteamLobby, lists joinable lobbies, and raises OnStartGame once a game should begin.
 * Hosting and listing each take either a Steam path or a Unity matchmaking path, chosen by
 * m_UseSteam. On Start it fetches the external IP into the lobby, subscribes to invite callbacks,
 * and joins a lobby passed on the command line once Steam is initialized. Joining records the
 * lobby among recent servers through the save manager, which also serves saved games for loading
 * and deletion, while UI calls are forwarded to m_MenuUI.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using BrandNewUI;
using Steamworks;

public class MainMenuManager : MonoBehaviour
{
	/// <summary>
	/// Starts with a no-op handler, so raising the event never hits a null delegate even when
	/// nothing has subscribed.
	/// </summary>
	public event Action<NetManager.StartConfig> OnStartGame = a => {};

    public MainMenuPopUpWindow PopUp { get { return m_MenuUI.PopUp; } }
	public Loading Loading { get { return m_MenuUI.Loading; } }
	public CreateGame CreateGame { get { return m_MenuUI.CreateGame; } }

	[SerializeField][Tooltip("Disable Steam for local testing (don't commit!)")]
	private bool m_UseSteam = true;
#pragma warning disable 0649
    [SerializeField] private BrandNewUI.MainMenuUI m_MenuUI;
    [SerializeField][Tooltip("Use random usernames for local testing of 2 and more clients (don't commit!)")]
    private bool m_RandomUsername;
#pragma warning restore 0649
    /// <summary>
    /// Null while matchmaking is off; MatchMakerEnabled adds and destroys this component around
    /// each non-Steam listing.
    /// </summary>
    private NetworkMatch m_MatchMaker;
    private KeyValueStorage.KVSSaveLoad m_SaveLoadManager = new KeyValueStorage.KVSSaveLoad();

    /// <summary>
    /// Shared by every host, join and list path; its IP, host config and client config are filled
    /// in by the calls below.
    /// </summary>
    public readonly SteamLobby Lobby = new SteamLobby();

    /// <summary>
    /// With Steam the name is the local Steam ID formatted through Transport.PlayerId, otherwise
    /// the device identifier. With m_RandomUsername a number from 1 to 9999 is appended
    /// (Random.Range excludes its int maximum), so one machine can run several distinct clients.
    /// </summary>
    public string GetUsername()
    {
        var username = UseSteam 
        ? new Transport.PlayerId(SteamUser.GetSteamID()).ToString()
        : SystemInfo.deviceUniqueIdentifier;
        if (m_RandomUsername)
            username += UnityEngine.Random.Range(1, 10000).ToString();

        return username;
    }

    public string GetSecondaryUsername()
    {
        // Steam display name, or an empty string when Steam is off.
        return UseSteam ? SteamFriends.GetPersonaName() : "";
    }

	public bool UseSteam => m_UseSteam;
    public bool MatchMakerEnabled
    {
        get { return m_MatchMaker != null; }      
        // Each true assignment adds another NetworkMatch component and points the field at it;
        // false destroys the current one if there is one.
        set
        {
            if (value)
                m_MatchMaker = gameObject.AddComponent<NetworkMatch>();
            else if (m_MatchMaker != null)
                Destroy(m_MatchMaker);
        }
    }

	private void Start()
	{
	    // Runs in the background, so Lobby.IP stays unset until the external address lookup
	    // finishes.
	    StartCoroutine(GetIP(new Transport.IPFinder()));

	    // An accepted invite joins the lobby and then shows the lobby UI through OnLobbyJoined.
	    Lobby.SubscribeInviteGameCallback(() => OnLobbyJoined(ShowLobby));

        var arguments = Environment.GetCommandLineArgs();
        var inviteIndex = -1;
        // Looks for the first argument containing connect_lobby and takes the argument after it as
        // the lobby ID, so "connect_lobby 1234" joins lobby 1234.
        foreach( var arg in arguments )
        {
            Debug.Log("[INVITE FRIEND] CommandLinesArgs: " + arg);
            if(arg.Contains("connect_lobby"))
            {
                inviteIndex = Array.IndexOf(arguments, arg);
                Debug.Log("[INVITE FRIEND] connect_lobby argument found");
                break;
            }
        }
        // Nothing happens if the flag is the last argument; a non-numeric ID makes
        // Convert.ToUInt64 throw.
        if (inviteIndex != -1 && arguments.Length > inviteIndex + 1)
        {
            StartCoroutine(JoinByInviteSteamAwaiter(new CSteamID(Convert.ToUInt64(arguments[inviteIndex + 1]))));
        }
	}

    /// <summary>
    /// Polls once per frame until SteamManager reports initialized, because joining needs Steam; if
    /// it never initializes, the coroutine never ends.
    /// </summary>
    private IEnumerator JoinByInviteSteamAwaiter(CSteamID lobbyID)
    {
        Debug.Log($"[INVITE FRIEND] Waiting for SteamManger.Init for lobbyID: {lobbyID}");

        // Wait for SteamManager to Initialize
        while( !SteamManager.Initialized )
            yield return null;

        Debug.Log("[INVITE FRIEND] SteamManager Initialized");
        Lobby.JoinInvitedLobby(lobbyID);
    }

    private void OnDestroy()
    {
        // Pairs with the subscription made in Start.
        Lobby.UnsubscribeInviteGameCallback();
    }

	IEnumerator GetIP(Transport.IPFinder ipFinder)
	{
	    yield return ipFinder.GetExternalAddressAsync();
		Lobby.IP = ipFinder.ExternalIP;
	}

	public void ShowLobby()
	{
		m_MenuUI.ShowLobby();
	}

	public void ShowMenu()
	{
		m_MenuUI.ShowMenu();
	}

	public void ShowLoading()
	{
		m_MenuUI.ShowLoading();
	}

	public void CancelLoading()
	{
		m_MenuUI.CancelLoading();
	}

	public void ShowPopup(string mainText, string positiveText, string negativeText = null, bool negBtnAvailable = true, string warningText = null, string editTextHint = null)
	{
		m_MenuUI.ShowPopup(mainText, positiveText, negativeText, negBtnAvailable, warningText, editTextHint);
	}

	/// <summary>
	/// Hosts from a save, using the save's name and password for the server directions. Steam lobby
	/// directions are used when Steam is on, and Unity matchmaking directions on the given port
	/// otherwise. onLobbyCreated is handed to Lobby.Create.
	/// </summary>
	public void CreateLoadLobby(KeyValueStorage.KVSSaveInfo save, int port, Action<EResult> onLobbyCreated)
	{
        var gameinfo = save;
        Transport.ServerConnectionDirections server = null;
        if (!m_UseSteam)
            server = new Transport.MatchmakingServerDirections(save.ServerName, save.ServerPassword, port);
        else
            server = new Transport.SteamOnlineServerDirections(Lobby, save.ServerName, save.ServerPassword);
        var config = new NetManager.HostLoadConfig(gameinfo, server, GetUsername());
        Lobby.Create(save.ServerName, config, onLobbyCreated);
	}

	/// <summary>
	/// Chooses the server the same way as CreateLoadLobby, but builds fresh game info with an empty
	/// character-selection map. seed must be a decimal integer, or int.Parse throws before any
	/// lobby is created.
	/// </summary>
	public void CreateLobby(string matchname, string matchpass, RegionMM region, ServerVisibility visibility, GameMode gamemode, bool friendlyfire, int port, string seed, Action<EResult> onLobbyCreated)
	{
		Transport.ServerConnectionDirections server = null;
        if (!m_UseSteam)
            server = new Transport.MatchmakingServerDirections(matchname, matchpass, port);
        else
            server = new Transport.SteamOnlineServerDirections(Lobby, matchname, matchpass);
        var config = new NetManager.HostNewConfig(server, GetUsername(),
            new KeyValueStorage.KVSGameInfo(matchname, matchpass, region, visibility, gamemode, friendlyfire, int.Parse(seed),
                new System.Collections.Generic.Dictionary<Transport.PlayerId, CharacterSelectedInfo>())); ;
        Lobby.Create(matchname, config, onLobbyCreated);
	}

	/// <summary>
	/// Does nothing until Steam is initialized. It then starts the game with the lobby's host
	/// config before announcing the local Steam ID as the lobby's game server.
	/// </summary>
	public void StartHostMM()
    {
        if (!SteamManager.Initialized) return;
		OnStartGame(Lobby.HostConfig);
		Lobby.SetGameServer(SteamUser.GetSteamID());
    }

    /// <summary>
    /// Acts only when Steam is on. The match must be a SteamMatchInfoSnapshot, whose lobby ID is
    /// joined with a client config built from both usernames; callback runs through OnLobbyJoined
    /// after the join.
    /// </summary>
    public void JoinLobby(Transport.IMatchInfoSnapshot match, Action callback)
    {
    	if( m_UseSteam )
    	{
            var steamMatch = match as Transport.SteamMatchInfoSnapshot;

    		Transport.ClientConnectDirections client = null;
            if (!m_UseSteam)
                client = new Transport.MatchmakingClientDirections(match, string.Empty);
            else
                client = new Transport.SteamClientDirections(Lobby, match);
            var config = new NetManager.ClientConfig(client, GetUsername(), GetSecondaryUsername());
			Lobby.Join(steamMatch.LobbyID, config, () => OnLobbyJoined(callback));
    	}
    }

    /// <summary>
    /// Records the lobby among recent servers and runs the caller's callback. It then registers a
    /// hook so the client starts with Lobby.ClientConfig when the lobby's game server is created.
    /// </summary>
    private void OnLobbyJoined(Action callback)
    {
		m_SaveLoadManager.AddToRecentServers(Lobby.ID);
		callback();
		Lobby.CreateGameServerCallback(() => OnStartGame(Lobby.ClientConfig));
    }

    public void TriggerOnStartGameEvent(NetManager.StartConfig cfg)
    {
        OnStartGame(cfg);
    }

    /// <summary>
    /// On the Steam path it requests the lobby list, applying the distance filter in the
    /// pre-request hook, then pings every lobby before reporting. Otherwise it lists through Unity
    /// matchmaking and switches the component off again in the callback.
    /// </summary>
    public void ListMatches(Action<bool, IEnumerable<Transport.IMatchInfoSnapshot>> result, ELobbyDistanceFilter distanceFilter
        )
    {
        if (m_UseSteam)
        {
            Lobby.ListLobbies(
                success =>
                {
                    if (!success)
                        Debug.Log("Failed to list matches");
                    StartCoroutine(SteamListMatchesWithPing(success, result));
                },
                () =>
                {
                    // Distance filter should be set after function is called and before Request, comments in SteamAPI.cs
                    SteamMatchmaking.AddRequestLobbyListDistanceFilter(distanceFilter);
                }
            );
        }
        else
        {
	        MatchMakerEnabled = true;
	        // Asks for the first page of up to 10 matches, with no name filter, private matches
	        // kept, an Elo target of 0 and request domain 1.
	        m_MatchMaker.ListMatches(
	            0,
	            10,
	            "",
	            false,
	            0,
				1,
	            (bool success, string extendedInfo, List<MatchInfoSnapshot> ms) =>
	            {
	                if (success)
	                    Debug.LogFormat("{0} matches found", ms.Count);
	                else
	                    Debug.Log("Failed to list matches");
	                // The wrapped snapshots are produced lazily, when the caller enumerates the
	                // result.
	                result(success, ms.Select(x => new Transport.UnityMatchInfoSnapshot(x)));
                    MatchMakerEnabled = false;
	            }
	        );
        }
    }

    /// <summary>
    /// Pings each listed lobby's IP and waits in 0.1-second steps while pings are pending, bounded
    /// by timer. It then builds snapshots pairing lobbies[i] with pings[i].time, destroys the pings
    /// and reports the result.
    /// </summary>
    private IEnumerator SteamListMatchesWithPing(bool success, Action<bool, IEnumerable<Transport.IMatchInfoSnapshot>> result)
    {
        // Copied to a list so its indexes stay aligned with pings even if Lobby.List changes
        // during the wait.
        List<SteamLobby.LobbyInfo> lobbies = Lobby.List.ToList();
        List<Ping> pings = new List<Ping>();
        foreach (var l in lobbies)
        {
            pings.Add(new Ping(l.IP));
        }
        float timer = 5;
        while (pings.Any(p => !p.isDone) && timer <= 5)
        {
            timer += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        List<Transport.IMatchInfoSnapshot> lobbyData = new List<Transport.IMatchInfoSnapshot>();
        for (int i = 0; i < lobbies.Count; i++)
        {
            lobbyData.Add(
                new Transport.SteamMatchInfoSnapshot(lobbies[i].ID, lobbies[i].Name, lobbies[i].Password, 
                                                     lobbies[i].HostName, lobbies[i].PlayersCount, lobbies[i].FriendlyFire, lobbies[i].GameMode, lobbies[i].Region, pings[i].time)  
            );
        }

        foreach (var p in pings)
        {
            p.DestroyPing();
        }
        result(success, lobbyData);
    }

    /// <summary>
    /// Works only with Steam; with Steam off, result is never called, and success is always
    /// reported as true.
    /// </summary>
    public void ListFriendsMatches(Action<bool, IEnumerable<Transport.IMatchInfoSnapshot>> result)
    {
        if (m_UseSteam)
        {
            Lobby.ListFriendsLobbies(() => StartCoroutine(SteamListMatchesWithPing(true, result)));
        }
    }
    /// <summary>
    /// Works only with Steam, like the friends listing; the recent IDs come from the same store
    /// that OnLobbyJoined writes to.
    /// </summary>
    public void ListRecentsMatches(Action<bool, IEnumerable<Transport.IMatchInfoSnapshot>> result)
    {
        if (m_UseSteam)
        {
            Lobby.ListRecentLobbies(m_SaveLoadManager.GetRecentsServers(), () => StartCoroutine(SteamListMatchesWithPing(true, result)));
        }
    }

    public void ClearFriendsSearch()
    {
        Lobby.ClearFriendsLobbies();
    }

    public void ClearRecents()
    {
        Lobby.ClearRecentLobbies();
    }
    public IEnumerable<KeyValueStorage.KVSSaveInfo> ListSavedGames()
    {
    	return m_SaveLoadManager.GetSavedGames();
    }

    public KeyValueStorage.KVSSaveInfo[] GetSaveGroup(string gameId)
    {
    	return m_SaveLoadManager.GetSaveGroup(gameId);
    }

    public void DeleteSave(KeyValueStorage.KVSSaveInfo save)
    {
     	m_SaveLoadManager.DeleteSave(save);
    }

    /// <summary>
    /// Iterates over a copy of the array and deletes each entry through DeleteSave.
    /// </summary>
    public void DeleteSaves(KeyValueStorage.KVSSaveInfo[] saves)
    {
        foreach(var save in saves.ToArray())
            DeleteSave(save);
    }
}

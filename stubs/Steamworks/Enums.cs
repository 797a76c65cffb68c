// Stand-in for Steamworks.NET: the enums the game uses, with Steam's values.
namespace Steamworks
{
    /// <summary>
    /// Steam's EResult has many more codes. A code not listed here still casts to EResult, but it
    /// equals none of these members.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultNoConnection = 3,
        k_EResultInvalidParam = 8,
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
    }

    public enum ELobbyComparison
    {
        k_ELobbyComparisonEqual = 0,
    }

    public enum ELobbyDistanceFilter
    {
        k_ELobbyDistanceFilterDefault = 1,
        k_ELobbyDistanceFilterWorldwide = 3,
    }

    public enum EChatEntryType
    {
        k_EChatEntryTypeChatMsg = 1,
    }

    // Reported to the lobby members as flags when a user enters or leaves the lobby.
    public enum EChatMemberStateChange
    {
        k_EChatMemberStateChangeEntered = 0x0001,
        k_EChatMemberStateChangeLeft = 0x0002,
        k_EChatMemberStateChangeDisconnected = 0x0004,
        k_EChatMemberStateChangeKicked = 0x0008,
        k_EChatMemberStateChangeBanned = 0x0010,
    }

    // The answer of LobbyEnter_t.m_EChatRoomEnterResponse.
    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseFull = 4,
        k_EChatRoomEnterResponseError = 5,
    }

    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public enum EFriendRelationship
    {
        k_EFriendRelationshipNone = 0,
        k_EFriendRelationshipFriend = 3,
        k_EFriendRelationshipIgnoredFriend = 6,
    }

    public enum EP2PSend
    {
        k_EP2PSendUnreliableNoDelay = 1,
        k_EP2PSendReliable = 2,
    }

    public enum EP2PSessionError
    {
        k_EP2PSessionErrorTimeout = 4,
    }

    public enum EBeginAuthSessionResult
    {
        k_EBeginAuthSessionResultOK = 0,
        k_EBeginAuthSessionResultInvalidTicket = 1,
        k_EBeginAuthSessionResultDuplicateRequest = 2,
    }

    public enum EAuthSessionResponse
    {
        k_EAuthSessionResponseOK = 0,
        k_EAuthSessionResponseUserNotConnectedToSteam = 1,
    }

    public enum ESteamInputType
    {
        k_ESteamInputType_Unknown = 0,
        k_ESteamInputType_PS4Controller = 5,
    }
}

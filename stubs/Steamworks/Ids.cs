// Stand-in for Steamworks.NET: the ids and handles that the game passes to and gets from Steam.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        // Steam packs an id as universe (8 bits), account type (4 bits), instance (20 bits) and account number (32 bits).
        internal static CSteamID Make(uint universe, uint accountType, uint instance, uint accountID)
        {
            return new CSteamID(((ulong)universe << 56) | ((ulong)accountType << 52) | ((ulong)instance << 32) | accountID);
        }

        public bool IsValid()
        {
            // Steamworks.NET's IsValid also checks the instance: an individual may not pass the
            // web instance, and a clan's instance must be 0. It requires a nonzero account number
            // only for individuals, clans and game servers. This stub ignores the instance and
            // requires a nonzero account number for every type.
            uint universe = (uint)(m_SteamID >> 56);
            uint accountType = (uint)(m_SteamID >> 52) & 0xF;
            uint accountID = (uint)m_SteamID;
            // Universes public..dev (1-4), account types individual..anonymous user (1-10).
            return universe >= 1 && universe <= 4 && accountType >= 1 && accountType <= 10 && accountID != 0;
        }

        public static explicit operator CSteamID(ulong value)
        {
            return new CSteamID(value);
        }

        public static bool operator ==(CSteamID x, CSteamID y)
        {
            return x.m_SteamID == y.m_SteamID;
        }

        public static bool operator !=(CSteamID x, CSteamID y)
        {
            return !(x == y);
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID id && Equals(id);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct CGameID
    {
        public ulong m_GameID;

        // An application's game id is its app id (game type "app" is 0).
        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId;
        }

        public static explicit operator ulong(CGameID that)
        {
            return that.m_GameID;
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;

        public HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public struct ControllerHandle_t
    {
        public ulong m_ControllerHandle;

        public ControllerHandle_t(ulong value)
        {
            m_ControllerHandle = value;
        }
    }
}

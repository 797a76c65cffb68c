/*
 * Wraps a player identifier string and converts it back to a Steam ID or a display name. Steam IDs
 * are stored as the prefix steamid: followed by the number. Equality and hashing use the wrapped
 * string.
 */
using System;
using Steamworks;

namespace Transport
{
    public struct PlayerId : IEquatable<PlayerId>
    {
        private readonly string m_Value;

        public PlayerId(string value)
        {
            m_Value = value;
        }

        public PlayerId(CSteamID steamid)
        {
            m_Value = "steamid:" + steamid;
        }

        public static implicit operator string(PlayerId value)
        {
            return value.m_Value;
        }

        public override string ToString()
        {
            return m_Value;
        }

        public static implicit operator PlayerId(string value)
        {
            return new PlayerId(value);
        }

        public override int GetHashCode()
        {
            return m_Value.GetHashCode();
        }

        public bool Equals(PlayerId other)
        {
            return m_Value.Equals((string)other);
        }

        public CSteamID ToSteamID()
        {
            // A value without the prefix, or whose remainder isn't a ulong, yields CSteamID.Nil;
            // for example steamid:42 gives CSteamID(42).
            if(!m_Value.StartsWith("steamid:"))
            {
                return CSteamID.Nil;
            }

            if(ulong.TryParse(m_Value.Substring("steamid:".Length), out var ret))
            {
                return new CSteamID(ret);
            }

            return CSteamID.Nil;
        }

        public string ToNickname()
        {
            var sid = ToSteamID();

            // Falls back to the raw string when the ID isn't a valid Steam ID or Steam isn't
            // initialized.
            if(sid.IsValid() && SteamManager.Initialized)
            {
                return SteamFriends.GetFriendPersonaName(sid) ?? m_Value;
            }
            else
            {
                return m_Value;
            }
        }
    }
}

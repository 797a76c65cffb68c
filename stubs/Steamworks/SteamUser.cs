// Stand-in for Steamworks.NET: SteamUser (the active user's id, logon, auth session tickets made and checked in this process).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUser
    {
        private const int TicketLength = 20;

        // The tickets handed out, by their bytes in hex: the user that got each one.
        private static readonly Dictionary<string, CSteamID> s_Tickets = new Dictionary<string, CSteamID>();
        private static uint s_LastTicket;

        public static CSteamID GetSteamID()
        {
            return SteamStandIn.Active.Id;
        }

        public static bool BLoggedOn()
        {
            return SteamStandIn.LoggedOn;
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            if (cbMaxTicket < TicketLength || pTicket.Length < TicketLength)
                return new HAuthTicket(0);
            byte[] ticket = new byte[TicketLength];
            Random.Shared.NextBytes(ticket);
            s_Tickets.Add(Convert.ToHexString(ticket), SteamStandIn.Active.Id);
            Array.Copy(ticket, pTicket, TicketLength);
            pcbTicket = TicketLength;
            return new HAuthTicket(++s_LastTicket);
        }

        // Checks a ticket that another user (or this one) handed over; the answer of Steam's servers follows as
        // ValidateAuthTicketResponse_t.
        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            CSteamID owner;
            if (cbAuthTicket < 0 || cbAuthTicket > pAuthTicket.Length
                || !s_Tickets.TryGetValue(Convert.ToHexString(pAuthTicket, 0, cbAuthTicket), out owner) || owner != steamID)
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
            SteamStandInUser user = SteamStandIn.Active;
            if (!user.AuthSessions.Add(steamID.m_SteamID))
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
            SteamCallbacks.Post(user, new ValidateAuthTicketResponse_t {
                m_SteamID = steamID,
                m_eAuthSessionResponse = SteamStandIn.LoggedOn
                    ? EAuthSessionResponse.k_EAuthSessionResponseOK
                    : EAuthSessionResponse.k_EAuthSessionResponseUserNotConnectedToSteam,
                m_OwnerSteamID = owner
            });
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
        }
    }

    internal partial class SteamStandInUser
    {
        // The users whose auth sessions this user has begun.
        public readonly HashSet<ulong> AuthSessions = new HashSet<ulong>();
    }
}

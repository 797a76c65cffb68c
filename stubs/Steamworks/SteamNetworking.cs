// Stand-in for Steamworks.NET: SteamNetworking (P2P packets between the users of this machine: straight to a user of
// this process, over loopback UDP to one of another, SteamStandInShared). A session with a user that is not up on this
// machine, or without logon to Steam, fails as P2PSessionConnectFail_t.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamNetworking
    {
        private const uint MaxUnreliablePacket = 1200;
        private const uint MaxReliablePacket = 1024 * 1024;

        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            uint max = eP2PSendType == EP2PSend.k_EP2PSendReliable ? MaxReliablePacket : MaxUnreliablePacket;
            if (cubData > max || cubData > pubData.Length)
                return false;
            SteamStandInUser sender = SteamStandIn.Active;
            SteamStandInUser receiver = SteamStandIn.Find(steamIDRemote);
            // Sending to a user opens (and accepts) the session with it.
            bool newSession = sender.P2PAccepted.Add(steamIDRemote.m_SteamID);
            byte[] data = new byte[cubData];
            Array.Copy(pubData, data, cubData);
            SteamStandInPacket packet = new SteamStandInPacket { Sender = sender.Id, Channel = nChannel, Data = data };
            if (!SteamStandIn.LoggedOn || (receiver == null && !SteamStandInShared.Send(steamIDRemote.m_SteamID, packet)))
            {
                if (newSession)
                    SteamCallbacks.Post(sender, new P2PSessionConnectFail_t { m_steamIDRemote = steamIDRemote, m_eP2PSessionError = (byte)EP2PSessionError.k_EP2PSessionErrorTimeout });
                return true;
            }
            if (receiver != null)
                Deliver(receiver, packet);
            return true;
        }

        // A packet reaches a user of this process: the user is asked once to accept the session; its packets wait till then.
        internal static void Deliver(SteamStandInUser receiver, SteamStandInPacket packet)
        {
            if (receiver.P2PAccepted.Contains(packet.Sender.m_SteamID))
            {
                receiver.P2PInbox.Add(packet);
                return;
            }
            if (!receiver.P2PWaiting.Exists(x => x.Sender == packet.Sender))
                SteamCallbacks.Post(receiver, new P2PSessionRequest_t { m_steamIDRemote = packet.Sender });
            receiver.P2PWaiting.Add(packet);
        }

        // The packets from other processes reach their users (an invite is posted as one).
        internal static void TakeReceived()
        {
            foreach (KeyValuePair<ulong, SteamStandInPacket> received in SteamStandInShared.TakeReceived())
            {
                SteamStandInUser receiver = SteamStandIn.Find(new CSteamID(received.Key));
                if (receiver != null && received.Value.Channel == SteamMatchmaking.InviteChannel)
                    SteamMatchmaking.Invited(receiver, BitConverter.ToUInt64(received.Value.Data, 0));
                else if (receiver != null)
                    Deliver(receiver, received.Value);
            }
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            TakeReceived();
            int index = SteamStandIn.Active.P2PInbox.FindIndex(x => x.Channel == nChannel);
            pcubMsgSize = index >= 0 ? (uint)SteamStandIn.Active.P2PInbox[index].Data.Length : 0;
            return index >= 0;
        }

        // Takes the next packet of the channel; pcubMsgSize is its size, of which what fits in pubDest is copied.
        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            List<SteamStandInPacket> inbox = SteamStandIn.Active.P2PInbox;
            int index = inbox.FindIndex(x => x.Channel == nChannel);
            if (index < 0)
            {
                pcubMsgSize = 0;
                psteamIDRemote = CSteamID.Nil;
                return false;
            }
            SteamStandInPacket packet = inbox[index];
            inbox.RemoveAt(index);
            Array.Copy(packet.Data, pubDest, Math.Min(packet.Data.Length, Math.Min(cubDest, pubDest.Length)));
            pcubMsgSize = (uint)packet.Data.Length;
            psteamIDRemote = packet.Sender;
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            if (!steamIDRemote.IsValid())
                return false;
            SteamStandInUser user = SteamStandIn.Active;
            user.P2PAccepted.Add(steamIDRemote.m_SteamID);
            user.P2PInbox.AddRange(user.P2PWaiting.FindAll(x => x.Sender == steamIDRemote));
            user.P2PWaiting.RemoveAll(x => x.Sender == steamIDRemote);
            return true;
        }
    }

    internal struct SteamStandInPacket
    {
        public CSteamID Sender;
        public int Channel;
        public byte[] Data;
    }

    internal partial class SteamStandInUser
    {
        // The users this user has a session with, the packets to read (in the order sent) and the packets of
        // users whose sessions are not accepted yet.
        public readonly HashSet<ulong> P2PAccepted = new HashSet<ulong>();
        public readonly List<SteamStandInPacket> P2PInbox = new List<SteamStandInPacket>();
        public readonly List<SteamStandInPacket> P2PWaiting = new List<SteamStandInPacket>();
    }
}

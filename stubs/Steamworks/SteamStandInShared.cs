// Stand-in for Steam's servers: what they share between the users of this machine lives in a folder
// (SteamStandIn.Folder): a file for each user that is up (its name, process and P2P port) and for each lobby (its
// data, members and chat). A change is made under the folder's lock and a file is replaced whole, so any process may
// read it at any time. P2P packets go over loopback UDP to the port that the receiving user's process listens on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace Steamworks
{
    internal static class SteamStandInShared
    {
        private static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { IncludeFields = true };
        private const int HeaderSize = 8 + 8 + 4 + 4 + 2 + 2;
        private const int MaxPiece = 60000;

        private static UdpClient s_Socket;
        private static Thread s_Receiver;
        private static readonly ConcurrentQueue<byte[]> s_Received = new ConcurrentQueue<byte[]>();
        private static readonly Dictionary<string, byte[][]> s_Pieces = new Dictionary<string, byte[][]>();
        private static uint s_LastMessage;
        private static readonly Dictionary<ulong, SteamStandInUserRecord> s_Known = new Dictionary<ulong, SteamStandInUserRecord>();

        private static string UsersFolder { get { return Path.Combine(SteamStandIn.Folder, "users"); } }
        private static string LobbiesFolder { get { return Path.Combine(SteamStandIn.Folder, "lobbies"); } }

        // The client comes up: this process listens for P2P packets and its users are known on the machine.
        internal static void Start()
        {
            Directory.CreateDirectory(UsersFolder);
            Directory.CreateDirectory(LobbiesFolder);
            s_Socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            s_Socket.Client.ReceiveBufferSize = 8 * 1024 * 1024;
            UdpClient socket = s_Socket;
            s_Receiver = new Thread(() => Receive(socket)) { IsBackground = true, Name = "Steam stand-in P2P" };
            s_Receiver.Start();
            foreach (SteamStandInUser user in SteamStandIn.Users)
                Register(user);
        }

        // The client goes down: its users leave their lobbies and are no longer known.
        internal static void Stop()
        {
            foreach (SteamStandInUser user in SteamStandIn.Users)
            {
                foreach (ulong lobby in user.Lobbies.Keys.ToList())
                    SteamStandIn.RunAs(user, () => SteamMatchmaking.LeaveLobby(new CSteamID(lobby)));
                File.Delete(UserFile(user.Id.m_SteamID));
            }
            s_Socket?.Dispose();
            s_Socket = null;
        }

        internal static void Register(SteamStandInUser user)
        {
            Write(UserFile(user.Id.m_SteamID), new SteamStandInUserRecord {
                Id = user.Id.m_SteamID, Name = user.Name, Process = Environment.ProcessId,
                Port = ((IPEndPoint)s_Socket.Client.LocalEndPoint).Port
            });
        }

        // A user that is up on this machine (its process still runs), or null.
        internal static SteamStandInUserRecord FindUser(ulong id)
        {
            SteamStandInUserRecord record = Read<SteamStandInUserRecord>(UserFile(id));
            return record != null && IsRunning(record.Process) ? record : null;
        }

        internal static IEnumerable<SteamStandInUserRecord> AllUsers()
        {
            return Files(UsersFolder).Select(id => FindUser(id)).Where(user => user != null);
        }

        internal static SteamStandInLobby FindLobby(ulong id)
        {
            return Read<SteamStandInLobby>(LobbyFile(id));
        }

        // The lobbies whose owner is up.
        internal static IEnumerable<SteamStandInLobby> AllLobbies()
        {
            return Files(LobbiesFolder).Select(FindLobby).Where(lobby => lobby != null && FindUser(lobby.Owner) != null);
        }

        // Changes a lobby under the lock; change answers whether it changed anything. A lobby without members goes.
        internal static SteamStandInLobby Change(ulong id, Func<SteamStandInLobby, bool> change)
        {
            using (Lock())
            {
                SteamStandInLobby lobby = FindLobby(id);
                if (lobby == null || !change(lobby))
                    return lobby;
                if (lobby.Members.Count == 0)
                    File.Delete(LobbyFile(id));
                else
                    Write(LobbyFile(id), lobby);
                return lobby;
            }
        }

        // Makes a lobby with a new account number (make gives the lobby of a number).
        internal static SteamStandInLobby Create(Func<uint, SteamStandInLobby> make)
        {
            using (Lock())
            {
                SteamStandInLobby lobby;
                do
                    lobby = make((uint)Random.Shared.Next(1, int.MaxValue));
                while (File.Exists(LobbyFile(lobby.Id)));
                Write(LobbyFile(lobby.Id), lobby);
                return lobby;
            }
        }

        // Sends a packet to a user of another process; false when that user is not up.
        internal static bool Send(ulong receiver, SteamStandInPacket packet)
        {
            // A user's port is looked up again after a second, so that a user that went is soon known to be gone.
            SteamStandInUserRecord user;
            if (!s_Known.TryGetValue(receiver, out user) || user == null || Environment.TickCount64 - user.LookedUp > 1000)
            {
                s_Known[receiver] = user = FindUser(receiver);
                if (user != null)
                    user.LookedUp = Environment.TickCount64;
            }
            if (user == null || s_Socket == null)
                return false;
            uint message = ++s_LastMessage;
            int count = Math.Max(1, (packet.Data.Length + MaxPiece - 1) / MaxPiece);
            for (int i = 0; i < count; i++)
            {
                int size = Math.Min(MaxPiece, packet.Data.Length - i * MaxPiece);
                byte[] datagram = new byte[HeaderSize + size];
                BitConverter.TryWriteBytes(datagram.AsSpan(0), receiver);
                BitConverter.TryWriteBytes(datagram.AsSpan(8), packet.Sender.m_SteamID);
                BitConverter.TryWriteBytes(datagram.AsSpan(16), packet.Channel);
                BitConverter.TryWriteBytes(datagram.AsSpan(20), message);
                BitConverter.TryWriteBytes(datagram.AsSpan(24), (ushort)i);
                BitConverter.TryWriteBytes(datagram.AsSpan(26), (ushort)count);
                Array.Copy(packet.Data, i * MaxPiece, datagram, HeaderSize, size);
                s_Socket.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, user.Port));
            }
            return true;
        }

        // The packets that came from other processes, whole, each with the user of this process it is for.
        internal static IEnumerable<KeyValuePair<ulong, SteamStandInPacket>> TakeReceived()
        {
            byte[] datagram;
            while (s_Received.TryDequeue(out datagram))
            {
                if (datagram.Length < HeaderSize)
                    continue;
                ulong receiver = BitConverter.ToUInt64(datagram, 0);
                ulong sender = BitConverter.ToUInt64(datagram, 8);
                int index = BitConverter.ToUInt16(datagram, 24);
                int count = BitConverter.ToUInt16(datagram, 26);
                string key = sender + ":" + BitConverter.ToUInt32(datagram, 20);
                byte[][] pieces;
                if (!s_Pieces.TryGetValue(key, out pieces))
                    s_Pieces.Add(key, pieces = new byte[count][]);
                if (index >= pieces.Length)
                    continue;
                pieces[index] = datagram.Skip(HeaderSize).ToArray();
                if (pieces.Any(piece => piece == null))
                    continue;
                s_Pieces.Remove(key);
                yield return new KeyValuePair<ulong, SteamStandInPacket>(receiver, new SteamStandInPacket {
                    Sender = new CSteamID(sender), Channel = BitConverter.ToInt32(datagram, 16), Data = pieces.SelectMany(piece => piece).ToArray()
                });
            }
        }

        private static void Receive(UdpClient socket)
        {
            IPEndPoint from = null;
            try
            {
                while (true)
                    s_Received.Enqueue(socket.Receive(ref from));
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // the socket was closed
            }
        }

        private static bool IsRunning(int process)
        {
            try
            {
                using (Process p = Process.GetProcessById(process))
                    return !p.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static string UserFile(ulong id)
        {
            return Path.Combine(UsersFolder, id + ".json");
        }

        private static string LobbyFile(ulong id)
        {
            return Path.Combine(LobbiesFolder, id + ".json");
        }

        private static IEnumerable<ulong> Files(string folder)
        {
            if (!Directory.Exists(folder))
                return Enumerable.Empty<ulong>();
            return Directory.GetFiles(folder, "*.json").Select(Path.GetFileNameWithoutExtension)
                .Select(name => ulong.TryParse(name, out ulong id) ? id : 0).Where(id => id != 0);
        }

        private static T Read<T>(string file) where T : class
        {
            try
            {
                return JsonSerializer.Deserialize<T>(File.ReadAllBytes(file), s_Json);
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                return null;
            }
        }

        // The file is replaced whole, so that a reader never sees half of it.
        private static void Write<T>(string file, T value)
        {
            string temporary = file + "." + Environment.ProcessId + ".tmp";
            File.WriteAllBytes(temporary, JsonSerializer.SerializeToUtf8Bytes(value, s_Json));
            File.Move(temporary, file, true);
        }

        // The folder's lock: a file that one process at a time holds open.
        private static FileStream Lock()
        {
            string file = Path.Combine(SteamStandIn.Folder, "lock");
            while (true)
            {
                try
                {
                    return new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(1);
                }
            }
        }
    }

    // A user that is up on this machine: its name, the process it runs in and the port of that process's P2P socket.
    internal class SteamStandInUserRecord
    {
        public ulong Id;
        public string Name;
        public int Process;
        public int Port;
        [System.Text.Json.Serialization.JsonIgnore]
        public long LookedUp;
    }
}

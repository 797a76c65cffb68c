using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    /// <summary>
    /// This is a class to hold client info. It's a class because I'm
    /// responding to authoritative reports go the same object that is
    /// kept in the dictionary. It saves me some method calls and another dictionary
    /// search.
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        public ClientState State;
        public ClientId Id;
        public PlayerId[] Players;
        public int Secret;

        /// <summary>
        /// Wire order is State, Id, Secret, player count, then each player as a string. Deserialize
        /// must read in exactly this order.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            writer.Write((byte) State);
            writer.Write(Id.Value);
            writer.Write(Secret);
            var count = Players.Length;
            writer.Write(count);

            foreach (var id in Players)
                writer.Write((string) id);
        }

        public void Deserialize(NetworkReader reader)
        {
            State = (ClientState) reader.ReadByte();
            Id = new ClientId(reader.ReadByte());
            Secret = reader.ReadInt32();
            var count = reader.ReadInt32();
            // Rejects a negative count, or one larger than the bytes left. Each player needs at
            // least one byte, so this caps allocation before any string is read.
            if (count < 0 || (ulong) count > (ulong) reader.Length - reader.Position)
                throw new InvalidOperationException("Invalid player count: " + count);
            Players = new PlayerId[count];

            for (int i = 0; i < count; i++)
                Players[i] = new PlayerId(reader.ReadString());
        }

        public override string ToString()
        {
            // Throws if Players is null, which it is until set or deserialized.
            return $"State: {State} ID: {Id} Players: {string.Join(",", Players.Select(p => p.ToString()).ToArray())} Secret: {Secret}";
        }
    }
}

/*
 * Holds the settings of one hosted game (name, password, region, visibility, mode, friendly fire,
 * seed and each player's chosen character) and converts them to and from two binary forms: the
 * transport NetworkWriter/NetworkReader pair and the BinaryWriter/BinaryReader pair. A newly
 * created game gets an ID built from the current Unix time and the seed, with a "w8_" prefix. That
 * prefix decides whether a trailing format-version int is written and read, so an ID without it
 * reads back with Version set to Unknown. Each Serialize overload must be read by the constructor
 * taking the matching reader, field for field in the same order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NetObjects;
using Transport;
using NetworkReader = Transport.NetworkReader;
using NetworkWriter = Transport.NetworkWriter;
using UnityEngine;

namespace KeyValueStorage
{
    public class KVSGameInfo
    {
        /// <summary>
        /// Used only to count whole seconds since 1970 for generated game IDs.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);

        public readonly string GameID;
        public readonly string ServerName;
        public readonly string ServerPassword;
        public readonly RegionMM Region;
        public readonly ServerVisibility ServerVisibility;
        public readonly GameMode GameMode;
        public readonly bool FriendlyFire;
        public readonly int Seed;
        /// <summary>
        /// Not readonly. The copy constructor passes this same dictionary instance to the new
        /// object, so changes through either object are visible in both.
        /// </summary>
        public Dictionary<PlayerId, CharacterSelectedInfo> SelectedCharacters;

        /// <summary>
        /// Serialize(NetworkWriter) writes this stored value, but Serialize(BinaryWriter) always
        /// writes FormatVersion.Actual instead.
        /// </summary>
        public FormatVersion Version;

        public KVSGameInfo(string gameID, string serverName, string serverPassword, RegionMM region, ServerVisibility serverVisibility, GameMode gameMode, bool friendlyFire, int seed, Dictionary<PlayerId, CharacterSelectedInfo> selectedCharacters, FormatVersion formatVersion)
        {
            GameID = gameID;
            ServerName = serverName;
            ServerPassword = serverPassword;
            Region = region;
            ServerVisibility = serverVisibility;
            GameMode = gameMode;
            FriendlyFire = friendlyFire;
            Seed = seed;
            Version = formatVersion;
            // The other fields are already assigned when this throws. The reader constructors do
            // not pass through this check.
            if (selectedCharacters == null) throw new ArgumentNullException("selectedCharacters");
            SelectedCharacters = selectedCharacters;
        }

        /// <summary>
        /// The cast to int drops fractional seconds: 1000.7 seconds past the epoch with seed 42
        /// gives "w8_1000:42". Version is set to FormatVersion.Actual.
        /// </summary>
        public KVSGameInfo(string serverName, string serverPassword, RegionMM region, ServerVisibility serverVisibility, GameMode gameMode, bool friendlyFire, int seed, Dictionary<PlayerId, CharacterSelectedInfo> selectedCharacters) : this(
            string.Format("w8_{0}:{1}", (int)(DateTime.UtcNow - UnixEpoch).TotalSeconds, seed),
            serverName,
            serverPassword,
            region,
            serverVisibility,
            gameMode,
            friendlyFire,
            seed,
            selectedCharacters,
            FormatVersion.Actual)
        { }

        public KVSGameInfo(KVSGameInfo gameInfo) : this(
            gameInfo.GameID,
            gameInfo.ServerName,
            gameInfo.ServerPassword,
            gameInfo.Region,
            gameInfo.ServerVisibility,
            gameInfo.GameMode,
            gameInfo.FriendlyFire,
            gameInfo.Seed,
            gameInfo.SelectedCharacters,
            gameInfo.Version)
        { }

        /// <summary>
        /// Keys are written as strings through PlayerId's string conversion, and values are written
        /// by their own Serialize. The order must match the NetworkReader constructor.
        /// </summary>
        public virtual void Serialize(NetworkWriter writer)
        {
            writer.Write(GameID);
            writer.Write(ServerName);
            writer.Write(ServerPassword);
            writer.Write((byte)Region);
            writer.Write((byte)ServerVisibility);
            writer.Write((byte)GameMode);
            writer.Write(FriendlyFire);
            writer.Write(Seed);
            NetData.SerializeDictionary(writer, SelectedCharacters, (w, i) => { w.Write((string)i); }, (w, i) => { i.Serialize(w); });

            // The trailing version int is present only for "w8_" IDs. The reader applies the same
            // test to the ID it has just read.
            if (GameID.StartsWith("w8_"))
                writer.Write((int)Version);
        }

        public KVSGameInfo(NetworkReader reader)
        {
            GameID = reader.ReadString();
            ServerName = reader.ReadString();
            ServerPassword = reader.ReadString();
            Region = (RegionMM)reader.ReadByte();
            ServerVisibility = (ServerVisibility)reader.ReadByte();
            GameMode = (GameMode)reader.ReadByte();
            FriendlyFire = reader.ReadBoolean();
            Seed = reader.ReadInt32();
            SelectedCharacters = NetData.DeserializeDictionary<PlayerId, CharacterSelectedInfo>(reader, (r) => new PlayerId(r.ReadString()), (r) => new CharacterSelectedInfo(r));

            // The int is narrowed to a byte before the enum cast, so only its low 8 bits survive:
            // 0x105 becomes 5.
            if (GameID.StartsWith("w8_"))
                Version = (FormatVersion)(byte)reader.ReadInt32();
            else
                Version = FormatVersion.Unknown;
        }

        /// <summary>
        /// BinaryWriter writes strings with a length prefix. The dictionary is written as an int
        /// count followed by key/value pairs.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer)
        {
            writer.Write(GameID);
            writer.Write(ServerName);
            writer.Write(ServerPassword);
            writer.Write((byte)Region);
            writer.Write((byte)ServerVisibility);
            writer.Write((byte)GameMode);
            writer.Write(FriendlyFire);
            writer.Write(Seed);
            writer.Write(SelectedCharacters.Count);
            foreach (var pair in SelectedCharacters)
            {
                writer.Write((string)pair.Key);
                pair.Value.Serialize(writer);
            }
            // Appended only when GameID has "w8_", matching when the reader expects the
            // trailing int.
            if (GameID.StartsWith("w8_"))
                writer.Write((int)FormatVersion.Actual);
        }

        public KVSGameInfo(BinaryReader reader)
        {
            GameID = reader.ReadString();
            ServerName = reader.ReadString();
            ServerPassword = reader.ReadString();
            Region = (RegionMM)reader.ReadByte();
            ServerVisibility = (ServerVisibility)reader.ReadByte();
            GameMode = (GameMode)reader.ReadByte();
            FriendlyFire = reader.ReadBoolean();
            Seed = reader.ReadInt32();
            int selectedCharactersCount = reader.ReadInt32();
            // The count read from the stream is used as the initial capacity. A negative count
            // makes the Dictionary constructor throw.
            SelectedCharacters = new Dictionary<PlayerId, CharacterSelectedInfo>(selectedCharactersCount);
            for (int i = 0; i < selectedCharactersCount; i++)
            {
                var playerId = new PlayerId(reader.ReadString());
                var info = new CharacterSelectedInfo(reader);
                // The value has already been read, so a duplicate's bytes are still consumed and
                // the stream stays aligned. The first entry for an ID is kept, and later ones are
                // logged and dropped.
                if (SelectedCharacters.ContainsKey(playerId))
                {
                    Debug.LogError("Duplicate player id in selected characters: " + (string)playerId);
                    continue;
                }
                SelectedCharacters[playerId] = info;
            }
            
            // Mirrors the conditional trailing int written by Serialize(BinaryWriter), narrowed to
            // a byte in the same way.
            if (GameID.StartsWith("w8_"))
                Version = (FormatVersion)(byte)reader.ReadInt32();
            else
                Version = FormatVersion.Unknown;
        }
    }
}

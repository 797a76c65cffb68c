/*
 * Describes one save: the game settings held by the base class, plus file path, last write time,
 * days, player id and progress. It reads and writes itself in a network form and a binary form.
 * Fields added in later format versions are read only when the stored version is high enough;
 * otherwise they get defaults. Loading from a binary file also decides whether the save's version
 * is supported.
 */
using System;
using System.IO;
using Transport;

namespace KeyValueStorage
{
    public class KVSSaveInfo : KVSGameInfo
    {
        /// <summary>
        /// Version stamped by the full constructor, and the highest version that loading still
        /// accepts as supported.
        /// </summary>
        private const byte CurrentFormatVersion = 13;

        public readonly string FilePath;
        public readonly DateTime LastWriteTime;
        public readonly int Days;
        public readonly string PlayerID;
        public bool Supported { get { return m_Supported; } }
        public float Progress { get; private set; }
        private readonly bool m_Supported = true;

        /// <summary>
        /// Copies the settings from an existing game info and stamps the current time. FilePath is
        /// not set here and stays null.
        /// </summary>
        public KVSSaveInfo(KVSGameInfo gameInfo, string playerId, int days, float progress) : base(gameInfo)
        {
            LastWriteTime = DateTime.Now;
            Days = days;
            PlayerID = playerId;
            Progress = progress;
        }

        public KVSSaveInfo(string gameId, string serverName, string serverPassword, RegionMM region, ServerVisibility serverVisibility, GameMode gameMode, bool friendlyFire, int seed, System.Collections.Generic.Dictionary<PlayerId, CharacterSelectedInfo> selectedCharacters, DateTime lastWriteTime, string playerId, string filePath, float progress) : base(gameId, serverName, serverPassword, region, serverVisibility, gameMode, friendlyFire, seed, selectedCharacters, (FormatVersion)CurrentFormatVersion) 
        {
            LastWriteTime = lastWriteTime;
            PlayerID = playerId;
            FilePath = filePath;
            Progress = progress;
        }
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(LastWriteTime);
            writer.Write(Days);
            // The player id exists from version 7 and progress from version 13, matching the
            // checks in the network reader constructor.
            if ((byte)Version >= 7)
                writer.Write(PlayerID);
            if ((byte)Version >= 13)
                writer.Write(Progress);
        }

        public KVSSaveInfo(NetworkReader reader) : base(reader)
        {
            LastWriteTime = reader.ReadDateTime();
            Days = reader.ReadInt32();
            if ((byte)Version >= 7)
            {
                PlayerID = reader.ReadString();
            }
            else
            {
                // Older saves get an empty player id, and below version 13 a progress of zero.
                PlayerID = "";
            }
            if ((byte)Version >= 13)
            {
                Progress = reader.ReadSingle();
            }
            else
            {
                Progress = 0;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // The time is stored as ToBinary's 64-bit value, which the file constructor restores
            // with FromBinary.
            writer.Write(LastWriteTime.ToBinary());
            writer.Write(Days);
            writer.Write(PlayerID);
            writer.Write(Progress);
        }

        public KVSSaveInfo(string filePath, BinaryReader reader) : base(reader)
        {
            FilePath = filePath;
            LastWriteTime = DateTime.FromBinary(reader.ReadInt64());
            Days = reader.ReadInt32();
            if ((byte)Version >= 7)
            {
                PlayerID = reader.ReadString();
            }
            else
            {
                PlayerID = "";
            }
            if ((byte)Version >= 13)
            {
                Progress = reader.ReadSingle();
            }
            else
            {
                Progress = 0;
            }

            // A save is supported only when its version is from 12 up to CurrentFormatVersion. For
            // example, 11 is too old and 14 too new.
            m_Supported = CurrentFormatVersion >= (byte)Version;
            if ((byte)Version < 12)
                m_Supported = false;
        }
    }
}

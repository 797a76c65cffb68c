/*
 * Pairs a chosen character with a storage UID and converts it to and from bytes: one byte for the
 * character, then a four-byte unsigned UID. Plain binary streams and network streams use the same
 * layout.
 */
using System.IO;
using Transport;

public class CharacterSelectedInfo
{
    public PlayerCharacter Character;
    public KeyValueStorage.UID UID;

    #region Constructors
    public CharacterSelectedInfo(PlayerCharacter character, KeyValueStorage.UID uid)
    {
        Character = character;
        UID = uid;
    }

    public CharacterSelectedInfo(BinaryReader reader)
    {
        // Reads in the same order that Serialize writes, so both sides must change together.
        Character = (PlayerCharacter)reader.ReadByte();
        UID = (KeyValueStorage.UID)reader.ReadUInt32();
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write((byte)Character);
        writer.Write((uint)UID);
    }

    public CharacterSelectedInfo(NetworkReader reader)
    {
        Character = (PlayerCharacter)reader.ReadByte();
        UID = (KeyValueStorage.UID)reader.ReadUInt32();
    }

    public void Serialize(NetworkWriter writer)
    {
        writer.Write((byte)Character);
        writer.Write((uint)UID);
    }
    #endregion
}

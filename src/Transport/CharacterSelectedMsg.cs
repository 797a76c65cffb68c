/*
 * Message pairing a character with a player id: the character travels as one byte, so a value
 * above 255 loses its high bits, and the id travels as a string rebuilt with new PlayerId.
 */
namespace Transport;

/// <summary>
/// Asks the host to give the character to the player.
/// </summary>
public class CharacterSelectedMsg : CustomMsgBase
{
    public PlayerCharacter Character;
    public PlayerId PlayerId;

    public override CustomMsgType MsgType => CustomMsgType.CharacterSelected;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write((byte)Character);
        writer.Write((string)PlayerId);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Character = (PlayerCharacter)reader.ReadByte();
        PlayerId = new PlayerId(reader.ReadString());
    }
}

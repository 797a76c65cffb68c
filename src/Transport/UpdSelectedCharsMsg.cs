/*
 * Sends the players' chosen characters as one network message: after the base fields, each entry
 * is written as the player id's string and the character as a single byte.
 */
using System.Collections.Generic;
using NetObjects;

namespace Transport;

/// <summary>
/// Sends the whole map of the characters selected by the players.
/// </summary>
public class UpdSelectedCharsMsg : CustomMsgBase
{
    public Dictionary<PlayerId, PlayerCharacter> SelectedCharacters;

    public override CustomMsgType MsgType => CustomMsgType.UpdSelectedChars;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        NetData.SerializeDictionary(writer, SelectedCharacters, (w, p) => w.Write((string)p), (w, c) => w.Write((byte)c));
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        // This reads in the same order and widths that Serialize wrote, base fields first, so any
        // change to one side must be made to the other.
        SelectedCharacters = NetData.DeserializeDictionary(reader, r => new PlayerId(r.ReadString()), r => (PlayerCharacter)r.ReadByte());
    }
}

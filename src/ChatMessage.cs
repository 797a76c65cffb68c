/*
 * A display-ready chat entry that pairs a raw message with its sender's nickname and character.
 */
using KeyValueStorage;

public class ChatMessage
{
  public UID SenderUID;
  public string SenderNickname;
  public PlayerCharacter SenderCharacter;
  public string Message;
}

/*
 * Replicated chat log. Each message is written as a packed sender UID followed by its text.
 * Deserialize replaces the whole list and raises MessageReceived for each entry beyond the
 * previous count.
 */
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;

public class ChatData : NetData
{
  public List<ChatData.ChatMessageData> Messages = new List<ChatData.ChatMessageData>();

  public event Action<ChatData.ChatMessageData> MessageReceived = (_ => { });

  public override NetDataType DataType
  {
    get
    {
      return NetDataType.Chat;
    }
  }

  public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
  {
    int count = this.Messages.Count;
    this.Messages = NetData.DeserializeList<ChatData.ChatMessageData>(reader, r => new ChatData.ChatMessageData(r)).ToList<ChatData.ChatMessageData>();
    // Only the tail counts as new: going from 3 to 5 messages raises for indices 3 and 4, and a
    // shorter or equal list raises nothing.
    if (count >= this.Messages.Count)
      return;
    for (int index = count; index < this.Messages.Count; ++index)
      this.MessageReceived.Invoke(this.Messages[index]);
  }

  public override void Serialize(NetworkWriter writer)
  {
    NetData.SerializeList<ChatData.ChatMessageData>(writer, this.Messages, (w, m) => m.Serialize(w));
  }

  public class ChatMessageData
  {
    public KeyValueStorage.UID Sender;
    public string Message;

    public ChatMessageData(KeyValueStorage.UID sender, string msg)
    {
      this.Sender = sender;
      this.Message = msg;
    }

    /// <summary>
    /// Reads the fields in the order Serialize writes them.
    /// </summary>
    public ChatMessageData(NetworkReader reader)
    {
      this.Sender = (KeyValueStorage.UID) reader.ReadPackedUInt32();
      this.Message = reader.ReadString();
    }

    public void Serialize(NetworkWriter writer)
    {
      writer.WritePackedUInt32((uint) this.Sender);
      writer.Write(this.Message);
    }
  }

  public delegate void MessageReceivedHandler(string chatMessate);
}

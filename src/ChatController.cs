/*
 * Keeps the replicated chat log and turns raw messages into display messages. Sending issues a
 * SendChatMessageCmd, and the handler appends it to ChatData and marks the data dirty. On
 * replicas, ChatData raises its own event when deserialization brings new entries. Both paths look
 * up the sender among the director's player infos, skip unknown or locally muted senders, and
 * raise MessageReceived with the sender's nickname and character attached.
 */
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;
using KeyValueStorage;

public class ChatController : NetBehaviour<ChatData>
{
  /// <summary>
  /// Filtering is local only: muted players' messages stay in the shared log and still appear in
  /// AllChatMessages.
  /// </summary>
  public List<PlayerId> LocalMuttedPlayers = new List<PlayerId>();

  /// <summary>
  /// Yields the whole log lazily, skipping any message whose sender has no PlayerInfo.
  /// </summary>
  public IEnumerable<ChatMessage> AllChatMessages
  {
    get
    {
      foreach (ChatData.ChatMessageData message in this.Data.Messages)
      {
        // Copies the loop variable so the lookup lambda captures this message.
        ChatData.ChatMessageData msg = message;
        PlayerInfo playerInfo = Enumerable.FirstOrDefault<PlayerInfo>(Locator.ObjectCreator.DirectorReplica.PlayerInfos, i => (uint) i.PlayerUID == (uint) msg.Sender);
        if (playerInfo != null)
          yield return new ChatMessage()
          {
            SenderUID = msg.Sender,
            SenderNickname = playerInfo.PlayerId.ToNickname(),
            SenderCharacter = playerInfo.PlayerCharacter,
            Message = msg.Message
          };
      }
    }
  }

  public override void OnInit(bool hasAuthority)
  {
    base.OnInit(hasAuthority);
    // Subscribing here and unsubscribing in OnDestroy stops the data object from calling into a
    // destroyed component.
    this.Data.MessageReceived += new Action<ChatData.ChatMessageData>(this.OnMessageReceived);
    this.Identity.RegisterCommandHandler<SendChatMessageCmd>(new Action<SendChatMessageCmd>(this.OnSendChatMessageCmd));
  }

  private void OnDestroy()
  {
    this.Data.MessageReceived -= new Action<ChatData.ChatMessageData>(this.OnMessageReceived);
  }

  private void OnMessageReceived(ChatData.ChatMessageData msg)
  {
    PlayerInfo playerInfo = Enumerable.FirstOrDefault<PlayerInfo>(Locator.ObjectCreator.DirectorReplica.PlayerInfos, i => (uint) i.PlayerUID == (uint) msg.Sender);
    if (playerInfo == null || this.LocalMuttedPlayers.Contains(playerInfo.PlayerId))
      return;
    this.MessageReceived.Invoke(new ChatMessage()
    {
      SenderUID = msg.Sender,
      SenderNickname = playerInfo.PlayerId.ToNickname(),
      SenderCharacter = playerInfo.PlayerCharacter,
      Message = msg.Message
    });
  }

  private void OnSendChatMessageCmd(SendChatMessageCmd cmd)
  {
    this.Data.Messages.Add(cmd.MessageData);
    // Marks the data for replication so other peers receive the new message.
    this.SetDirty("ChatMessageCmdRecieved");
    // The command side raises MessageReceived directly, with the same mute and unknown-sender
    // checks as OnMessageReceived.
    PlayerInfo playerInfo = Enumerable.FirstOrDefault<PlayerInfo>(Locator.ObjectCreator.DirectorReplica.PlayerInfos, i => (uint) i.PlayerUID == (uint) cmd.MessageData.Sender);
    if (playerInfo == null || this.LocalMuttedPlayers.Contains(playerInfo.PlayerId))
      return;
    this.MessageReceived.Invoke(new ChatMessage()
    {
      SenderUID = cmd.MessageData.Sender,
      SenderNickname = playerInfo.PlayerId.ToNickname(),
      SenderCharacter = playerInfo.PlayerCharacter,
      Message = cmd.MessageData.Message
    });
  }

  public void SendChatMessageCmd(UID sender, string msg)
  {
    this.SendCommand<SendChatMessageCmd>(new SendChatMessageCmd()
    {
      MessageData = new ChatData.ChatMessageData(sender, msg)
    });
  }

  /// <summary>
  /// Starts with an empty handler so Invoke needs no null check.
  /// </summary>
  public event System.Action<ChatMessage> MessageReceived = (_ => { });
}

namespace Transport;

/// <summary>
/// Shows a notification over the actor; the text is a localization key.
/// </summary>
public class ActorShowNotificationRpc : RpcMsgBase
{
    public string NotificationText;

    public override CustomMsgType MsgType => CustomMsgType.ActorShowNotificationsRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(NotificationText);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        NotificationText = reader.ReadString();
    }
}

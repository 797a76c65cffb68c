namespace Transport;

/// <summary>
/// Sends the info of a client that joined or changed. Info must be set before sending.
/// </summary>
public class ClientInfoUpdatedMsg : CustomMsgBase
{
    public ClientInfo Info;

    public override CustomMsgType MsgType => CustomMsgType.ClientInfoUpdated;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        Info.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Info = new ClientInfo();
        Info.Deserialize(reader);
    }
}

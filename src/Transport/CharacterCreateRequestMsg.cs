namespace Transport;

/// <summary>
/// Asks the host to create the players of a client. Info must be set before sending.
/// </summary>
public class CharacterCreateRequestMsg : CustomMsgBase
{
    public ClientInfo Info;

    public override CustomMsgType MsgType => CustomMsgType.CharacterCreateRequest;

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

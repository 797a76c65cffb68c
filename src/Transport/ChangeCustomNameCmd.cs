/*
 * Command message with one name string after the base fields; both sides must keep this order, and
 * a null name comes back as an empty string.
 */
namespace Transport;

/// <summary>
/// Sets the custom name of a building.
/// </summary>
public class ChangeCustomNameCmd : CmdMsgBase
{
    public string Name;

    public override CustomMsgType MsgType => CustomMsgType.ChangeCustomNameCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Name);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Name = reader.ReadString();
    }
}

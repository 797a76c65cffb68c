/*
 * Command message with one flag after the base fields; the reader turns any nonzero byte into
 * true.
 */
namespace Transport;

/// <summary>
/// Locks or unlocks a building.
/// </summary>
public class LockBuildingCmd : CmdMsgBase
{
    public bool Locked;

    public override CustomMsgType MsgType => CustomMsgType.LockBuildingCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Locked);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Locked = reader.ReadBoolean();
    }
}

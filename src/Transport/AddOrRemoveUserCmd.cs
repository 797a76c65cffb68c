using KeyValueStorage;

namespace Transport;

/// <summary>
/// Adds a user to a building, removes one, or removes them all (UserUID unused then).
/// </summary>
public class AddOrRemoveUserCmd : CmdMsgBase
{
    public BuildingUserAction Action;
    public UID UserUID;

    public override CustomMsgType MsgType => CustomMsgType.AddOrRemoveUserCmdMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write((byte)Action);
        writer.WritePackedUInt32((uint)UserUID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Action = (BuildingUserAction)reader.ReadByte();
        UserUID = (UID)reader.ReadPackedUInt32();
    }
}

using KeyValueStorage;

namespace Transport;

/// <summary>
/// Asks a player to open the building BuildingUID or to close its current one.
/// </summary>
public class OpenOrCloseBuildingCmd : CmdMsgBase
{
    public PlayerBuildingAction Action;
    public UID BuildingUID;

    public override CustomMsgType MsgType => CustomMsgType.OpenOrCloseBuildingCmdMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write((byte)Action);
        writer.WritePackedUInt32((uint)BuildingUID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Action = (PlayerBuildingAction)reader.ReadByte();
        BuildingUID = (UID)reader.ReadPackedUInt32();
    }
}

using KeyValueStorage;

namespace Transport;

/// <summary>
/// Asks a building to upgrade, paid for by the visiting player.
/// </summary>
public class UpgradeBuildingCmd : CmdMsgBase
{
    public UID VisitorUID;

    public override CustomMsgType MsgType => CustomMsgType.UpgradeBuildingCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)VisitorUID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        VisitorUID = (UID)reader.ReadPackedUInt32();
    }
}

namespace Transport;

/// <summary>
/// Asks a bag to drop its loot: all of it as residues, or one random item.
/// </summary>
public class BagDropLootCmd : CmdMsgBase
{
    public bool IsResidues;

    public override CustomMsgType MsgType => CustomMsgType.BagDropLootCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(IsResidues);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        IsResidues = reader.ReadBoolean();
    }
}

namespace Transport;

/// <summary>
/// Reports a tamed creature's satiety to its owner's creatures behaviour.
/// </summary>
public class SetDataSatietyCmd : CmdMsgBase
{
    public float Satiety;

    public override CustomMsgType MsgType => CustomMsgType.SetDataSatietyCmdMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Satiety);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Satiety = reader.ReadSingle();
    }
}

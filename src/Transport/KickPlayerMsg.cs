namespace Transport;

/// <summary>
/// Tells a client that the host kicks it; it saves its game with these values first.
/// </summary>
public class KickPlayerMsg : CustomMsgBase
{
    public int DaysSurvived;
    public float Progress;

    public override CustomMsgType MsgType => CustomMsgType.KickPlayerMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(DaysSurvived);
        writer.Write(Progress);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        DaysSurvived = reader.ReadInt32();
        Progress = reader.ReadSingle();
    }
}

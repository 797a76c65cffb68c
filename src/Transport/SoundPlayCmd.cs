/*
 * Command asking for a sound to play: a clip id string, a float Distance and three flags, written
 * after the base fields and read back in that same order.
 */
namespace Transport;

public class SoundPlayCmd : CmdMsgBase
{
    public string ClipId;
    public float Distance;
    public bool IsOverlay;
    public bool ShufflePitch;
    public bool Loop;

    public override CustomMsgType MsgType => CustomMsgType.SoundPlayCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        // These five values are read back in this order, and SoundPlaySelectivelyCmd appends its
        // own field after them.
        writer.Write(ClipId);
        writer.Write(Distance);
        writer.Write(IsOverlay);
        writer.Write(ShufflePitch);
        writer.Write(Loop);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        ClipId = reader.ReadString();
        Distance = reader.ReadSingle();
        IsOverlay = reader.ReadBoolean();
        ShufflePitch = reader.ReadBoolean();
        Loop = reader.ReadBoolean();
    }
}

/*
 * RPC with the same payload as SoundPlayCmd: clip id, Distance and three flags, placed after the
 * RpcMsgBase Receiver id.
 */
namespace Transport;

class SoundPlayRpc : RpcMsgBase
{
    public string ClipId;
    public float Distance;
    public bool IsOverlay;
    public bool ShufflePitch;
    public bool Loop;

    public override CustomMsgType MsgType => CustomMsgType.SoundPlayRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        // These five values are read back in this order, and SoundPlaySelectivelyRpc appends its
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

/*
 * SoundPlayCmd extended with one packed UID, BackgroundReciever, written after all of the base
 * sound fields.
 */
using KeyValueStorage;

namespace Transport;

public class SoundPlaySelectivelyCmd : SoundPlayCmd
{
    public UID BackgroundReciever;

    public override CustomMsgType MsgType => CustomMsgType.SoundPlaySelectivelyCmd;

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        // Read last, since the base has already taken the clip id, Distance and flags from the
        // stream.
        BackgroundReciever = (UID)reader.ReadPackedUInt32();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)BackgroundReciever);
    }
}

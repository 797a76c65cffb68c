/*
 * SoundPlayRpc extended with a BackgroundReciever UID, packed and written after all the inherited
 * sound fields.
 */
using KeyValueStorage;

namespace Transport;

class SoundPlaySelectivelyRpc : SoundPlayRpc
{
    public UID BackgroundReciever;

    public override CustomMsgType MsgType => CustomMsgType.SoundPlaySelectivelyRpc;

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        // Comes after the base sound fields, so the base read has to finish first.
        BackgroundReciever = (UID)reader.ReadPackedUInt32();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)BackgroundReciever);
    }
}

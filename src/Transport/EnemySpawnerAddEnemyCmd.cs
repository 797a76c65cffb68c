/*
 * Command naming one enemy by UID, sent as a packed unsigned 32-bit integer after the base command
 * fields.
 */
namespace Transport;

class EnemySpawnerAddEnemyCmd : CmdMsgBase
{
    public KeyValueStorage.UID Enemy;

    public override CustomMsgType MsgType => CustomMsgType.EnemySpawnerAddEnemyCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // Cast to uint for the packed writer; Deserialize casts the value back to UID.
        writer.WritePackedUInt32((uint)Enemy);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Enemy = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

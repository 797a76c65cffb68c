/*
 * Holds synced turret state on top of the new terminal data: a sender UID and a current-user UID.
 * Each is written as a packed uint after the base fields and read back in the same order.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class TurretFinalData : NewTerminalData
{
    public KeyValueStorage.UID SenderUID;

    public KeyValueStorage.UID CurrentUser;

    public override NetDataType DataType => NetDataType.TurretData;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WritePackedUInt32((uint)SenderUID);
        writer.WritePackedUInt32((uint)CurrentUser);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        SenderUID = (UID)reader.ReadPackedUInt32();
        CurrentUser = (UID)reader.ReadPackedUInt32();
    }
}

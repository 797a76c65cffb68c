/*
 * Adds the creature's owner, its follower and a domestication flag to the walker's replicated
 * data, written after the base fields.
 */
using KeyValueStorage;
using Transport;

public class CreatureHolderData : AIWalkerData
{
    public bool CanBeDomisticated;
    public override NetObjects.NetDataType DataType => NetObjects.NetDataType.Creature;

    public UID OwnerUID = UID.Invalid; // only animals in cages has owner
    public UID FollowerUID = UID.Invalid;// follower can be killed

    /// <summary>
    /// The write order (base, owner, follower, flag) must match Deserialize exactly; the UIDs
    /// travel as packed unsigned integers.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)OwnerUID);
        writer.WritePackedUInt32((uint)FollowerUID);

        writer.Write(CanBeDomisticated);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        try
        {
            base.Deserialize(reader, formatVersion);
            OwnerUID = (UID)reader.ReadPackedUInt32();
            FollowerUID = (UID)reader.ReadPackedUInt32();
            CanBeDomisticated = reader.ReadBoolean();
        }
        finally
        {
        }
    }
}

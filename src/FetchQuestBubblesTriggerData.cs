/*
 * Holds the synced state of the bubble trigger: a single flag recording whether the bubbles were
 * already shown, serialized as one boolean.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class FetchQuestBubblesTriggerData : NetData
{
    public bool AlreadyHaveBeenShowed;

    public override NetDataType DataType => NetDataType.FetchQuestBubblesTrigger;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(AlreadyHaveBeenShowed);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        AlreadyHaveBeenShowed = reader.ReadBoolean();
    }
}

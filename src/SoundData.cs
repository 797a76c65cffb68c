/*
 * Holds the loop state of a Sound for network sync. Serialize and Deserialize handle the same five
 * fields in the same order; changing one without the other shifts every later field.
 */
using KeyValueStorage;
using UnityEngine;
using Transport;

public class SoundData : NetObjects.NetData
{
    public bool IsPlayingLooped;
    /// <summary>
    /// A clip key, resolved with ClipById.
    /// </summary>
    public string ClipId;
    public float Distance;
    public bool IsOverlay;
    public bool ShufflePitch;
    public override NetObjects.NetDataType DataType { get { return NetObjects.NetDataType.Sound; } }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(IsPlayingLooped);
        writer.Write(ClipId);
        writer.Write(Distance);
        writer.Write(IsOverlay);
        writer.Write(ShufflePitch);
    }

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        IsPlayingLooped = reader.ReadBoolean();
        ClipId = reader.ReadString();
        Distance = reader.ReadSingle();
        IsOverlay = reader.ReadBoolean();
        ShufflePitch = reader.ReadBoolean();
    }
}

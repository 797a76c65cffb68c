/*
 * Command reporting an achievement counter change: after the base fields it writes the type as a
 * four-byte int, the update kind as one byte, then Counter.
 */
namespace Transport;

public class AchievCounterUpdatedCmd : CmdMsgBase
{
    public AchievementType AchievType;
    public AchievementUpdateType UpdateType;
    /// <summary>
    /// Defaults to 1, so a message whose sender never sets it carries 1.
    /// </summary>
    public int Counter = 1;

    public override CustomMsgType MsgType => CustomMsgType.AchievCounterUpdatedCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((int)AchievType);
        writer.Write((byte)UpdateType);
        writer.Write(Counter);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        AchievType = (AchievementType)reader.ReadInt32();
        UpdateType = (AchievementUpdateType)reader.ReadByte();
        Counter = reader.ReadInt32();
    }
}

/*
 * Command adding or removing a quest item: the ItemID string is written first, then the update
 * kind as one byte.
 */
namespace Transport;

public class QuestItemUpdateCmd : CmdMsgBase
{
    /// <summary>
    /// Byte-backed so it fits the single byte written for Type; AddItem is 0 and RemoveItem is 1.
    /// </summary>
    public enum UpdateType : byte
    {
        AddItem,
        RemoveItem
    }

    public override CustomMsgType MsgType => CustomMsgType.QuestItemUpdateCmd;

    public string ItemID;

    public UpdateType Type;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.ItemID);
        writer.Write((byte)this.Type);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        this.ItemID = reader.ReadString();
        this.Type = (UpdateType)reader.ReadByte();
    }
}

/*
 * Inventory data with the active slot index written after the base fields. Serialize and
 * Deserialize must keep that order, base first and then one unsigned 16-bit value.
 */
using Transport;
using KeyValueStorage;

public class PlayerInventoryData : InventoryData
{
  public ushort ActiveSlot;

  public override NetObjects.NetDataType DataType
  {
    get
    {
      return NetObjects.NetDataType.PlayerInventory;
    }
  }

  public override void Serialize(NetworkWriter writer)
  {
    base.Serialize(writer);

    writer.Write(ActiveSlot);
  }

  public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
  {
    base.Deserialize(reader, formatVersion);

    ActiveSlot = reader.ReadUInt16();
  }
}

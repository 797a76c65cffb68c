/*
 * Network data for an item model, carrying the full serialized Item and the sender's UID between
 * position marks.
 */
using KeyValueStorage;
using NetObjects;
using Transport;

public class ItemModelData : ObjectModelData
{
	/// <summary>
	/// These fields are filled only when reading formats older than version 9.
	/// </summary>
	private int tcount;

	private float thealth;

	public Item Item;
	public UID Sender;

	/// <summary>
	/// Rebuilds an item from the old count and health once the caller supplies the model's id.
	/// </summary>
	public Item GetItemForPreviousVersionUser(string itemModelId)
	{
		return new Item(itemModelId, this.tcount, this.thealth);
	}

	public override NetDataType DataType => NetDataType.ItemModel;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);

		NetData.WritePositionMark(writer);

		// Writing with clean: true also clears the item's Dirty flag.
		this.Item.Serialize(writer, clean: true);

		NetData.WritePositionMark(writer);
		writer.WritePackedUInt32((uint)this.Sender);
		NetData.WritePositionMark(writer);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);

		NetData.ReadPositionMark(reader, "ItemModelData:A");

		// Formats below 9 stored count and health instead of an item, so Item is left null and
		// GetItemForPreviousVersionUser rebuilds it later.
		if (formatVersion < (FormatVersion)9)
		{
			tcount = reader.ReadInt32();

			NetData.ReadPositionMark(reader, "ItemModelData:B");

			thealth = reader.ReadSingle();

			NetData.ReadPositionMark(reader, "ItemModelData:C");

			Item = null;

			Sender = (UID)reader.ReadPackedUInt32();

			NetData.ReadPositionMark(reader, "ItemModelData:D");
		}
		else
		{
			Item = new Item(reader, formatVersion);

			NetData.ReadPositionMark(reader, "ItemModelData:B");

			Sender = (UID)reader.ReadPackedUInt32();

			NetData.ReadPositionMark(reader, "ItemModelData:C");
		}
	}
}

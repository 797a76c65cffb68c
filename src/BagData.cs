/*
 * Network data for a bag: the base item-model data followed by the item list. Both are read back
 * in the same order they are written, so the two methods must change together.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

public sealed class BagData : ItemModelData
{
	public List<Item> ItemList = new List<Item>();

	public override NetDataType DataType
	{
		get
		{
			return NetDataType.Bag;
		}
	}

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		InventoryData.SerializeItems(writer, ItemList, false);
	}

	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		ItemList = InventoryData.DeserializeItems(reader, formatVersion).ToList();
	}
}

/*
 * Command message carrying a list of items, written with InventoryData.SerializeItems after the
 * base fields; reading always parses them as format v0_12_10 and turns the result into a List.
 */
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;

namespace Transport;

/// <summary>
/// Adds items to a bag's drop list.
/// </summary>
public class BagAddDropCmd : CmdMsgBase
{
    public List<Item> Items;

    public override CustomMsgType MsgType => CustomMsgType.BagAddDropCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        InventoryData.SerializeItems(writer, Items);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Items = InventoryData.DeserializeItems(reader, FormatVersion.v0_12_10).ToList();
    }
}

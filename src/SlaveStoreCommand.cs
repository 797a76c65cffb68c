/*
 * Command "slave" that inspects the client's networked data store, found through the scene's
 * NetObjectCreator, for the UID in param[2]. "info" prints the stored record's authority, tile,
 * prefab, Base64 payload, hash code and MD5 checksum. "log" prints the store's log for the UID
 * between begin and end markers. "parse" deserializes the payload using its format version and
 * prints headers and values one per line.
 */
using KeyValueStorage;
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class SlaveStoreCommand : ConsoleCommand
{
    public SlaveStoreCommand(IConsole console) : base(console) { }

    public override string Description
    {
        get { return "slave [info|log] <uid> - display information about an object by uid"; }
    }

    public override void Perform(string[] param)
    {
        // The store is located through a scene search each time the command runs.
        var store = UnityEngine.Object.FindObjectOfType<NetObjectCreator>().Client.Store;
        switch (param[1])
        {
            case "info":
                // uint.Parse throws on a missing or non-numeric UID, and the result is cast to the
                // store's UID type.
                var uid = (UID)uint.Parse(param[2]);
                var data = store.GetDataReadOnly(uid);
                if (data == null)
                {
                    console.Print("No data with uid " + uid + " found");
                    break;
                }

                console.Print($"Authority: {data.Authority}");
                console.Print($"Tile: {data.TileIndex}");
                console.Print($"Prefab: {data.PrefabId}");
                console.Print($"Data: {Convert.ToBase64String(data.Data)}");
                console.Print($"Hash: {data.GetHashCode()}");
                console.Print("MD5: " + Transport.Checksum.ToString(Transport.Checksum.Compute(data.Data)));
                break;

            case "log":
                var uid2 = (UID)uint.Parse(param[2]);
                console.Print($"{uid2} LOG BEGIN");
                console.Print(store.GetLog(uid2));
                console.Print($"{uid2} LOG END");
                break;

            case "parse":
                var uid3 = (UID)uint.Parse(param[2]);
                var data3 = store.GetDataReadOnly(uid3);
                // When there is no record, "parse" prints nothing, while "info" prints a not-found
                // message.
                if (data3 != null)
                {
                    IEnumerable<NetDataType> headers;
                    List<NetData> values;
                    NetData.TestDeserialize(data3.Data, data3.FormatVersion, out headers, out values, true);
                    console.Print("Headers:");
                    console.Print(string.Join("\n", headers.Select(h => h.ToString()).ToArray()));
                    console.Print("Datas:");
                    console.Print(string.Join("\n", values.Select(d => d.ToString()).ToArray()));
                }
                break;

            default:
                console.Print("Unknown slave store command: " + param[1]);
                break;
        }
    }
}

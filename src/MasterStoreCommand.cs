/*
 * Inspects entries of the network master store by UID. Perform locates the NetManager in the scene
 * and dispatches on param[1]. "info" prints a summary of the entry, "log" prints the store's log
 * for the UID between begin and end markers, and "parse" prints the summary and then the headers
 * and data items decoded from the stored bytes. TryGetData and GenerateDescription are shared by
 * the info and parse branches.
 */
using System;
using System.Linq;
using System.Text;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

internal class MasterStoreCommand : ConsoleCommand
{
    public override string Description => "master [info|log|parse] <uid> - display information about an object by uid\n";

    public MasterStoreCommand(IConsole console)
        : base(console)
    {
    }

    /// <summary>
    /// Reads the UID from param[2] with uint.Parse, which throws on missing, negative or
    /// non-numeric text. It prints a message and returns false when the store has no entry for that
    /// UID.
    /// </summary>
    private bool TryGetData(KVStoreMaster store, string[] param, out IKVObjectMaster obj)
    {
        UID uid = (UID)uint.Parse(param[2]);
        obj = store.GetDataReadOnly(uid);
        if (obj == null)
        {
            console.Print($"No data with uid {uid} found");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Produces one line each for tile index, prefab, owner, observers (comma-separated) and the
    /// raw data in Base64. It ends with a checksum line computed over the same bytes.
    /// </summary>
    private string GenerateDescription(IKVObjectMaster data)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine($"Tile: {data.TileIndex}");
        stringBuilder.AppendLine($"Prefab: {data.PrefabId}");
        stringBuilder.AppendLine($"Owner: {data.OwnerId}");
        stringBuilder.AppendLine("Observers: " + string.Join(", ", data.Observers.Select((ClientId o) => o.ToString()).ToArray()));
        stringBuilder.AppendLine($"Data: {Convert.ToBase64String(data.Data)}");
        stringBuilder.AppendLine($"MD5: {Checksum.ToString(Checksum.Compute(data.Data))}");
        return stringBuilder.ToString();
    }

    public override void Perform(string[] param)
    {
        // FindObjectOfType returns the first active NetManager; a scene without one leaves this
        // null and the property access throws.
        KVStoreMaster masterStore = UnityEngine.Object.FindObjectOfType<NetManager>().MasterStore;
        string text = param[1];
        if (!(text == "info"))
        {
            if (text == "log")
            {
                // The log branch parses the UID itself and does not check whether an entry exists,
                // so it prints whatever GetLog returns for that UID.
                UID uid = (UID)uint.Parse(param[2]);
                console.Print(uid + " LOG BEGIN");
                console.Print(masterStore.GetLog(uid));
                console.Print(uid + " LOG END");
            }
            else if (!(text == "parse"))
            {
                console.Print("Unknown slave store command: " + param[1]);
            }
            else if (TryGetData(masterStore, param, out var obj))
            {
                console.Print(GenerateDescription(obj));
                // Decodes the bytes using the entry's own FormatVersion, producing a list of
                // header types and a list of data items. Each list is then printed with one item
                // per line.
                NetData.TestDeserialize(obj.Data, obj.FormatVersion, out var headers, out var datas, true);
                console.Print("Headers:");
                console.Print(string.Join("\n", headers.Select((NetDataType h) => h.ToString()).ToArray()));
                console.Print("Datas:");
                console.Print(string.Join("\n", datas.Select((NetData d) => d.ToString()).ToArray()));
            }
        }
        else if (TryGetData(masterStore, param, out var infoObj))
        {
            console.Print(GenerateDescription(infoObj));
        }
    }
}

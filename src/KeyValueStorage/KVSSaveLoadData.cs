/*
 * Bundles what is needed to restore a game: the save info, snapshots of all stored objects, the
 * last UID handed out, and pending serialized commands per object UID. It can be built from live
 * master objects, which are converted to save snapshots. It travels in network form, where the
 * reading constructor must take the fields in the same order Serialize writes them: info, last
 * UID, command queue, then objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;

namespace KeyValueStorage
{
    public class KVSSaveLoadData
    {
        public readonly KVSSaveInfo SaveInfo;
        public readonly List<KVObjectSave> MainStore;
        public readonly UID LastUsedUID;
        public readonly Dictionary<UID, List<KVSerializedCmd>> CmdQueue;

        public KVSSaveLoadData(KVSSaveInfo saveInfo, List<KVObjectSave> mainStore, UID lastUsedUid,
            Dictionary<UID, List<KVSerializedCmd>> cmdQueue)
        {
            // The reference inputs are required; a null throws ArgumentNullException at
            // construction.
            SaveInfo = saveInfo ?? throw new ArgumentNullException(nameof(saveInfo));
            MainStore = mainStore ?? throw new ArgumentNullException(nameof(mainStore));
            LastUsedUID = lastUsedUid;
            CmdQueue = cmdQueue ?? throw new ArgumentNullException(nameof(cmdQueue));
        }

        public KVSSaveLoadData(KVSSaveInfo saveInfo, List<KVObjectMaster> mainStore, UID lastUsedUid,
            Dictionary<UID, List<KVSerializedCmd>> cmdQueue)
            : this(saveInfo, mainStore.Select(o => new KVObjectSave(o)).ToList(), lastUsedUid, cmdQueue) { }

        public void Serialize(NetworkWriter writer)
        {
            SaveInfo.Serialize(writer);
            // UIDs are written packed, so small values take fewer bytes; the reader uses
            // ReadPackedUInt32 to match.
            writer.WritePackedUInt32((uint)LastUsedUID);
            NetData.SerializeDictionary(writer, CmdQueue,
                (w, uid) => { w.WritePackedUInt32((uint)uid); },
                (w, list) => NetData.SerializeList(w, list,
                    (w2, i) => { i.Serialize(w2); }));
            NetData.SerializeList(writer, MainStore, (w, i) => { i.Serialize(w); });
        }

        public KVSSaveLoadData(NetworkReader reader)
        {
            SaveInfo = new KVSSaveInfo(reader);
            LastUsedUID = (UID)reader.ReadPackedUInt32();
            CmdQueue = NetData.DeserializeDictionary(reader, r => (UID)r.ReadPackedUInt32(),
                r => NetData.DeserializeList(r, r2 => KVSerializedCmd.Deserialize(r2)));
            MainStore = NetData.DeserializeList(reader, r => KVObjectSave.Deserialize(r));
        }
    }
}

/*
 * Counts object change requests per client and per object UID, caching each object's prefab id
 * from the master store when that object is first seen, and formats the counts as a text report.
 * AddStat is the only writer and ToString only reads the tallies.
 */
using System.Collections.Generic;
using KeyValueStorage;
using System.Linq;
using System.Text;

namespace Transport
{
    public class ObjectChangeRequestStats
    {
        private Dictionary<ClientId, Dictionary<UID, ObjectStats>> StatsByClient;
        private KVStoreMaster MasterStore;

        public ObjectChangeRequestStats(KVStoreMaster store)
        {
            MasterStore = store;
            StatsByClient = new Dictionary<ClientId, Dictionary<UID, ObjectStats>>();
        }

        public void AddStat(ClientId client, UID uid)
        {
            if(!StatsByClient.TryGetValue(client, out var stats))
            {
                stats = new Dictionary<UID, ObjectStats>();
                StatsByClient.Add(client, stats);
            }

            if(!stats.TryGetValue(uid, out var stat))
            {
                // The prefab is read only on the first request for this client and UID; later
                // requests reuse the cached value.
                stat = new ObjectStats(MasterStore.GetDataReadOnly(uid).PrefabId);
                stats.Add(uid, stat);
            }

            // This also runs for a newly created entry, so a first request leaves Count at 1.
            stat.Inc();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Object Change Requests: ");
            foreach(var kvp in StatsByClient)
            {
                var total = kvp.Value.Select(x => x.Value.Count).Sum();
                // Each client's line gives the total, then at most three UIDs with the highest
                // counts, written as uid:prefab(count).
                var statsTop = kvp.Value.OrderByDescending(x => x.Value.Count).Take(3).Select(x => string.Format("{0}:{1}({2})", x.Key, x.Value.Prefab, x.Value.Count));

                sb.AppendFormat("Client {0}: ", kvp.Key);
                sb.AppendFormat("Total {0}|", total);
                sb.Append(string.Join(", ", statsTop.ToArray()));
                sb.AppendLine();
            }

            return sb.ToString();
        }

        private class ObjectStats
        {
            public string Prefab;
            public int Count;

            public ObjectStats(string prefab)
            {
                Prefab = prefab;
                Count = 0;
            }

            public void Inc()
            {
                Count++;
            }
        }
    }
}

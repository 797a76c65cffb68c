/*
 * Records per-object network traffic and totals it by direction. Each LogSend or LogReceive call
 * appends one record holding a raw size and a transport size. The totals rescan the whole list
 * each time they are read, and Sum merges several collectors into a new one.
 */
using System.Collections.Generic;
using System.Linq;

namespace Transport
{
    public class ClientObjectDataStat
    {
        private enum Direction { Send, Receive }

        private struct Record
        {
            public KeyValueStorage.UID uid;
            public string prefabId;
            public int rawSize;
            public int compSize;
            public Direction direction;
        }

        private List<Record> m_Records = new List<Record>();
        /// <summary>
        /// These filters are lazy, so a total includes every record logged up to the moment it is
        /// read.
        /// </summary>
        private IEnumerable<Record> SendRecords => m_Records.Where(r => r.direction == Direction.Send);
        private IEnumerable<Record> ReceiveRecords => m_Records.Where(r => r.direction == Direction.Receive);

        static int SumRawSize(IEnumerable<Record> records)
        {
            // An empty sequence gives 0; raw sizes 10 and 30 give 40.
            return records.Aggregate(0, (sum, rec) => sum += rec.rawSize);
        }

        static int SumCompSize(IEnumerable<Record> records)
        {
            return records.Aggregate(0, (sum, rec) => sum += rec.compSize);
        }

        public void LogSend(KeyValueStorage.UID uid, string prefabId, int objSize, int transportSize)
        {
            m_Records.Add(new Record{uid = uid, prefabId = prefabId, rawSize = objSize, compSize = transportSize, direction = Direction.Send});
        }

        public void LogReceive(KeyValueStorage.UID uid, string prefabId, int objSize, int transportSize)
        {
            m_Records.Add(new Record{uid = uid, prefabId = prefabId, rawSize = objSize, compSize = transportSize, direction = Direction.Receive});
        }

        public int RawSizeSend => SumRawSize(SendRecords);
        public int CompSizeSend => SumCompSize(SendRecords);
        public int RawSizeReceive => SumRawSize(ReceiveRecords);
        public int CompSizeReceive => SumCompSize(ReceiveRecords);

        /// <summary>
        /// Null entries are skipped and the remaining records are concatenated, so RawSizeSend of
        /// the result equals the sum of each input's RawSizeSend; the inputs are left unchanged.
        /// </summary>
        public static ClientObjectDataStat Sum(IEnumerable<ClientObjectDataStat> stats)
        {
            return new ClientObjectDataStat { m_Records = stats.Where(s=>s!=null).SelectMany(s => s.m_Records).ToList()};
        }
    }
}

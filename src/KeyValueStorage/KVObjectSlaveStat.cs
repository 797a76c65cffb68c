/*
 * Counts the bytes of traffic for one stored object over one round: data changes up and down, plus
 * commands and RPCs sent and received, each kept per message type. Typed messages are measured by
 * serializing them into a reused writer. Samples can be merged with Sum, reduced to per-sample
 * figures with Avg and Divide, and read back as totals or per-type values.
 */
using System.Collections.Generic;
using System.Linq;
using Transport;

namespace KeyValueStorage
{
    public class KVObjectSlaveStat
    {
        /// <summary>
        /// Up-change bytes plus all command and RPC bytes sent. For example, UpChange 20, commands
        /// {1:10} and RPCs {2:5, 3:5} give 40.
        /// </summary>
        public uint TotalSend => UpChange +
            m_CmdSend.Aggregate((uint)0, (size, kvp) => size + kvp.Value) +
            m_RpcSend.Aggregate((uint)0, (size, kvp) => size + kvp.Value);

        public uint TotalReceive => DownChange +
            m_CmdReceive.Aggregate((uint)0, (size, kvp) => size + kvp.Value) +
            m_RpcReceive.Aggregate((uint)0, (size, kvp) => size + kvp.Value);

        /// <summary>
        /// Each message type seen in any direction, listed once.
        /// </summary>
        public IEnumerable<short> MsgTypes => m_CmdSend.Keys
            .Concat(m_CmdReceive.Keys)
            .Concat(m_RpcSend.Keys)
            .Concat(m_RpcReceive.Keys).Distinct();

        /// <summary>
        /// TryGetValue leaves 0 for a missing type, so absent entries count as zero. For example,
        /// 10 command bytes and 4 RPC bytes sent for one type give send = 14 and receive = 0.
        /// </summary>
        public void GetMsgStats(short type, out uint send, out uint receive)
        {
            uint cs;
            m_CmdSend.TryGetValue(type, out cs);
            uint rs;
            m_RpcSend.TryGetValue(type, out rs);
            uint cr;
            m_CmdReceive.TryGetValue(type, out cr);
            uint rr;
            m_RpcReceive.TryGetValue(type, out rr);

            send = cs + rs;
            receive = cr + rr;
        }

        public uint UpChange { get; private set; }

        public void LogUpChange(uint size)
        {
            UpChange = size;
        }

        public uint DownChange { get; private set; }

        /// <summary>
        /// Down-changes add up within one sample.
        /// </summary>
        public void LogDownChange(uint size)
        {
            DownChange += size;
        }

        public void LogCmdSend(short msgType, uint size)
        {
            // When the type is new, TryGetValue sets currentSize to 0, so the first entry is just
            // size; the same holds in the other three Log methods.
            uint currentSize;
            m_CmdSend.TryGetValue(msgType, out currentSize);
            m_CmdSend[msgType] = currentSize + size;
        }

        public void LogCmdSend<T>(T cmd) where T : CmdMsgBase
        {
            LogCmdSend((short)cmd.MsgType, GetMsgSize(cmd));
        }

        public void LogCmdReceive(short msgType, uint size)
        {
            uint currentSize;
            m_CmdReceive.TryGetValue(msgType, out currentSize);
            m_CmdReceive[msgType] = currentSize + size;
        }

        public void LogCmdReceive<T>(T cmd) where T : CmdMsgBase
        {
            LogCmdReceive((short)cmd.MsgType, GetMsgSize(cmd));
        }

        public void LogRpcSend(short msgType, uint size)
        {
            uint currentSize;
            m_RpcSend.TryGetValue(msgType, out currentSize);
            m_RpcSend[msgType] = currentSize + size;
        }

        public void LogRpcSend<T>(T rpc) where T : RpcMsgBase
        {
            LogRpcSend((short)rpc.MsgType, GetMsgSize(rpc));
        }

        public void LogRpcReceive(short msgType, uint size)
        {
            uint currentSize;
            m_RpcReceive.TryGetValue(msgType, out currentSize);
            m_RpcReceive[msgType] = currentSize + size;
        }

        public void LogRpcReceive<T>(T rpc) where T : RpcMsgBase
        {
            LogRpcReceive((short)rpc.MsgType, GetMsgSize(rpc));
        }

        /// <summary>
        /// Null samples are skipped, and per-type counts are added key by key, so a type found in
        /// only some samples still appears. For example, {5:10} and {5:6, 7:2} give {5:16, 7:2}.
        /// </summary>
        public static KVObjectSlaveStat Sum(IEnumerable<KVObjectSlaveStat> stats)
        {
            var ret = new KVObjectSlaveStat();
            foreach (var stat in stats.Where(s => s != null))
            {
                ret.UpChange += stat.UpChange;
                ret.DownChange += stat.DownChange;
                foreach (var cmdStat in stat.m_CmdSend)
                {
                    uint currentSize;
                    ret.m_CmdSend.TryGetValue(cmdStat.Key, out currentSize);
                    ret.m_CmdSend[cmdStat.Key] = currentSize + cmdStat.Value;
                }
                foreach (var cmdStat in stat.m_CmdReceive)
                {
                    uint currentSize;
                    ret.m_CmdReceive.TryGetValue(cmdStat.Key, out currentSize);
                    ret.m_CmdReceive[cmdStat.Key] = currentSize + cmdStat.Value;
                }
                foreach (var rpcStat in stat.m_RpcSend)
                {
                    uint currentSize;
                    ret.m_RpcSend.TryGetValue(rpcStat.Key, out currentSize);
                    ret.m_RpcSend[rpcStat.Key] = currentSize + rpcStat.Value;
                }
                foreach (var rpcStat in stat.m_RpcReceive)
                {
                    uint currentSize;
                    ret.m_RpcReceive.TryGetValue(rpcStat.Key, out currentSize);
                    ret.m_RpcReceive[rpcStat.Key] = currentSize + rpcStat.Value;
                }
            }

            return ret;
        }

        public static KVObjectSlaveStat Avg(IEnumerable<KVObjectSlaveStat> stats)
        {
            // The sequence is read into a list once, so it is enumerated a single time and its
            // count is known.
            var statsList = stats.ToList();
            return Avg(statsList, (uint)statsList.Count);
        }

        /// <summary>
        /// Sums the given samples, then divides by count, which need not equal the number of
        /// samples given.
        /// </summary>
        public static KVObjectSlaveStat Avg(IEnumerable<KVObjectSlaveStat> stats, uint count)
        {
            var ret = Sum(stats);
            ret.Divide(count);
            return ret;
        }

        /// <summary>
        /// This is integer division, so remainders are dropped: 7 bytes over 2 samples give 3. Each
        /// dictionary is copied with ToList first, so the values are rewritten outside the
        /// enumeration of that same dictionary.
        /// </summary>
        public void Divide(uint count)
        {
            UpChange /= count;
            DownChange /= count;

            foreach (var cmdStat in m_CmdSend.ToList())
            {
                m_CmdSend[cmdStat.Key] = cmdStat.Value / count;
            }
            foreach (var cmdStat in m_CmdReceive.ToList())
            {
                m_CmdReceive[cmdStat.Key] = cmdStat.Value / count;
            }
            foreach (var rpcStat in m_RpcSend.ToList())
            {
                m_RpcSend[rpcStat.Key] = rpcStat.Value / count;
            }
            foreach (var rpcStat in m_RpcReceive.ToList())
            {
                m_RpcReceive[rpcStat.Key] = rpcStat.Value / count;
            }
        }

        public KVObjectSlaveStat()
        {
            UpChange = 0;
            DownChange = 0;
            m_CmdSend = m_CmdSend ?? new Dictionary<short, uint>();
            m_CmdReceive = m_CmdReceive ?? new Dictionary<short, uint>();
            m_RpcSend = m_RpcSend ?? new Dictionary<short, uint>();
            m_RpcReceive = m_RpcReceive ?? new Dictionary<short, uint>();
            foreach (var dict in new[] { m_CmdSend, m_CmdReceive, m_RpcSend, m_RpcReceive })
            {
                foreach (var key in dict.Keys.ToList())
                {
                    dict[key] = 0;
                }
            }
        }

        private Dictionary<short, uint> m_CmdSend;
        private Dictionary<short, uint> m_CmdReceive;
        private Dictionary<short, uint> m_RpcSend;
        private Dictionary<short, uint> m_RpcReceive;

        private NetworkWriter m_CachedWriter = new NetworkWriter();

        /// <summary>
        /// The writer is rewound each time, so its position after Serialize equals the message's
        /// size in bytes. Reusing it avoids creating a new writer for every message.
        /// </summary>
        private uint GetMsgSize<T>(T msg) where T : CustomMsgBase
        {
            m_CachedWriter.SeekZero();
            msg.Serialize(m_CachedWriter);
            return m_CachedWriter.Position;
        }
    }
}

/*
 * Keeps stats set by designers on the component and copies them into the networked data, which
 * holds the live Stat objects. Lookups by type go through a dictionary built lazily from the data.
 * The initial stats are added when data is first created, and before deserialization when the
 * counts don't match. Changes that need authority are refused and logged otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StatHolder<T> : PoolObject<T>, IStatHolder where T : StatHolderData, new()
{
    [SerializeField] private List<Stat> stats = new List<Stat>();
    private Dictionary<StatType, Stat> m_StatsByType;

    public IEnumerable<Stat> DesignersStats => stats;

    /// <summary>
    /// Only the counts are compared; the types are not.
    /// </summary>
    public bool StatsCreated => stats.Count == Data.Stats.Count;

    private Dictionary<StatType, Stat> StatsByType
    {
        get
        {
            if (m_StatsByType == null)
            {
                m_StatsByType = new Dictionary<StatType, Stat>();
                foreach (var stat in Data.Stats)
                {
                    m_StatsByType[stat.type] = stat;
                }
            }

            return m_StatsByType;
        }
    }

    /// <summary>
    /// The stats must be in the data before deserializing, because DeserializeStat updates only
    /// stats that already exist and drops any other type.
    /// </summary>
    protected override void PreDeserialize()
    {
        base.PreDeserialize();
        if (!StatsCreated)
        {
            AddInitialStats();
        }
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        AddInitialStats();
    }

    protected void AddInitialStats()
    {
        foreach (var stat in stats)
        {
            Data.Add(stat);
        }
    }

    public void AddStatRange(IEnumerable<Stat> stat)
    {
        foreach (var s in stat)
        {
            AddStat(s);
        }
    }

    /// <summary>
    /// Adding a second stat of a type that already exists is logged and ignored; otherwise the stat
    /// goes into both the data and the cache.
    /// </summary>
    public void AddStat(Stat stat)
    {
        if (GetStat(stat.type) != null)
        {
            Debug.LogError("Adding stat I already have: " + stat.type);
            return;
        }

        Data.Add(stat);
        StatsByType.Add(stat.type, stat);
    }

    /// <summary>
    /// Looks in the cache first, then in the data, caching any match. As a last resort it uses the
    /// designer list, which logs an error and is not cached. Returns null if no stat of that type
    /// is found.
    /// </summary>
    public Stat GetStat(StatType type)
    {
        Stat stat;
        StatsByType.TryGetValue(type, out stat);
        if (stat != null)
        {
            return stat;
        }

        stat = Data.Stats.FirstOrDefault(s => s.type == type);
        if (stat != null)
        {
            StatsByType[type] = stat;
            return stat;
        }

        stat = stats.FirstOrDefault(s => s.type == type);
        if (stat != null)
        {
            Debug.LogError("That BadBoy got stat from Designer's Data! Name: " + name);
        }

        return stat;
    }

    /// <summary>
    /// Fixed stats ignore value writes and Reset until they are unfixed.
    /// </summary>
    public void AuthFix(bool isFixed = true)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't fix stats without authority!");
            return;
        }

        foreach (var stat in Data.Stats)
        {
            stat.Fixed = isFixed;
        }
    }

    /// <summary>
    /// Stats passed in except keep their values.
    /// </summary>
    protected virtual void ResetStats(params Stat[] except)
    {
        foreach (var stat in Data.Stats.Except(except))
        {
            stat.Reset();
        }
    }

    public override string DebugInfo => base.DebugInfo + "\nStats:\n" +
        string.Join("", Data.Stats.Select(x => string.Format("  {0}: {1}\n", x.type, x.value)).ToArray());
}

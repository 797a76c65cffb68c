/*
 * StatHolderData holds the stats of a networked object and writes each one as a type byte, a float
 * value and a fixed flag. Deserializing updates the Stat instances already in the list instead of
 * creating new ones, so handlers and subscriptions on them survive. Stat keeps its value in an
 * obscured float. Its setter respects the fixed flag, routes the change through an optional delta
 * handler, clamps at zero and raises OnChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using UnityEngine;

public class StatHolderData : NetObjects.NetData
{
    private List<Stat> m_Stats = new List<Stat>();
    public override NetObjects.NetDataType DataType
    {
        get { return NetObjects.NetDataType.StatHolder; }
    }

    public List<Stat> Stats => m_Stats;

    /// <summary>
    /// Contains compares Stat references, so two objects of the same type can both be added here;
    /// StatHolder.AddStat performs the type check.
    /// </summary>
    public void Add(Stat stat)
    {
        if (!m_Stats.Contains(stat))
        {
            m_Stats.Add(stat);
        }
    }

    public Stat Get(StatType type)
    {
        foreach (var s in m_Stats)
        {
            if (s.type == type)
            {
                return s;
            }
        }
        return null;
    }

    public override void Serialize(Transport.NetworkWriter writer)
    {
        SerializeList(writer, m_Stats, MakeNullableSerializer<Stat>(SerializeStat));
    }

    public override void Deserialize(Transport.NetworkReader reader, FormatVersion formatVersion)
    {
        // DeserializeStat matches against the current list before it is replaced, and unknown
        // types come back as null and are filtered out.
        m_Stats = DeserializeList(reader, MakeNullableDeserializer<Stat>(DeserializeStat)).Where(s => s != null).ToList();
    }

    private void SerializeStat(Transport.NetworkWriter w, Stat s)
    {
        w.Write((byte)s.type);
        w.Write(s.value);
        w.Write(s.Fixed);
    }

    private Stat DeserializeStat(Transport.NetworkReader r)
    {
        var type = (StatType) r.ReadByte();
        Stat result = null;
        if (m_Stats != null)
        {
            result = m_Stats.FirstOrDefault(s => s.type == type);
        }
        
        // The value and the flag are still read for an unknown type, so the reader stays aligned
        // with the next entry.
        if (result == null)
        {
            r.ReadSingle();
            r.ReadBoolean();
            return null;
        }

        var syncedValue = r.ReadSingle();
        var syncedFixed = r.ReadBoolean();
        // The delta handler is detached and Fixed cleared so the synced value is written as it is,
        // without the HealthDelta cap or the fixed block. OnChange still fires, and restoring
        // Fixed can raise OnFixed.
        var deltaHandler = result.onDelta;
        result.onDelta = null;
        result.Fixed = false;
        result.value = syncedValue;
        result.onDelta = deltaHandler;
        result.Fixed = syncedFixed;
        return result;
    }
}

[Serializable]
public class Stat : ISerializationCallbackReceiver
{
    [SerializeField] private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat pure;
    public static float baseSpeed = 0.035f;
    public DeltaDelegate onDelta;
    public StatType type;
    private bool m_IsFixed;
    public event Action<Stat> OnFixed;
    public event Action<Stat> OnChange;
    private float m_Default;

    public float DefaultValue
    {
        get { return m_Default; }
    }

    /// <summary>
    /// Example: pure 50, with HealthDelta for max 100, and a write of 120 gives a delta of 70
    /// capped to 50, ending at 100. A write of -10 clamps pure to 0. A delta of zero changes
    /// nothing and raises no event.
    /// </summary>
    public float value
    {
        get { return pure; }
        set
        {
            if (Fixed) return;
            var castedValue = value;
            float delta = castedValue - pure;
            if (onDelta != null)
            {
                delta = onDelta(this, delta);
            }
            if (delta == 0)
            {
                return;
            }
            pure += delta;
            if (pure < 0)
            {
                pure = 0;
            }
            if (OnChange != null)
            {
                OnChange(this);
            }
        }
    }

    public float AsPercentage
    {
        // For example, 25 becomes 0.25.
        get { return value*0.01f; }
    }

    public bool Fixed
    {
        get
        {
            return m_IsFixed;
        }
        // OnFixed is raised only when the flag actually changes.
        set
        {
            if (m_IsFixed == value)
            {
                return;
            }
            m_IsFixed = value;
            if (OnFixed != null)
            {
                OnFixed(this);
            }
        }
    }

    public Stat(StatType type) : this()
    {
        this.type = type;
    }

    /// <summary>
    /// -1 marks the default as unset; OnAfterDeserialize copies pure into it while it is still
    /// negative.
    /// </summary>
    private Stat()
    {
        m_Default = -1;
    }

    public static StatType Type(string type)
    {
        // Enum.Parse is case-sensitive and throws ArgumentException for a name that isn't a
        // StatType.
        return (StatType)Enum.Parse(typeof(StatType), type);
    }

    /// <summary>
    /// Writes the default directly, skipping onDelta and the zero clamp. It is still blocked by
    /// Fixed and still raises OnChange.
    /// </summary>
    public void Reset()
    {
        if (Fixed) return;
        pure = m_Default;
        if (OnChange != null)
        {
            OnChange(this);
        }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        if (m_Default < 0) m_Default = pure;
    }

    public delegate float DeltaDelegate(Stat stat, float delta);
}

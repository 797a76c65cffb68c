/*
 * Base for one behaviour of an effect. It holds a duration, an optional include or exclude list of
 * actor ids and an optional condition, and it drives the subclass start and update hooks. Init
 * binds the actor and Perform checks the list and the condition. Update then ticks the subclass
 * until it reports completion, starting it late if the condition was false at Perform. Static
 * helpers build subclasses from parameter dictionaries by id, and write or read them with a
 * one-byte type tag followed by the fields from Serialize.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Transport;

public abstract class EffectBehaviour
{
    /// <summary>
    /// Each member's byte value is its declaration position and is what goes on the wire, so
    /// reordering or inserting members changes how existing data is read.
    /// </summary>
    private enum EffectBehaviourType : byte
    {
        Stat,
        Block,
        Action,
        Conditional,
        Additional,
        Skill,
        AddAura,
        AdditionalHitEffect
    }

    public enum InclusionType : byte
    {
        Include, Exclude
    }

    public bool Active { get; set; }

    protected readonly float m_Duration;

    private readonly InclusionType m_InclusionType;
    /// <summary>
    /// Null means no list was given, and then every actor passes the inclusion rule.
    /// </summary>
    private readonly HashSet<string> m_Affected; // Values - actors id

    private readonly EffectCondition m_Condition;
    private readonly string m_ConditionString;

    protected IActor m_Actor;

    /// <summary>
    /// Creates set of string values from csv without spaces
    /// Values equals to actors id
    /// </summary>
    private static HashSet<string> ParseAffected(string affected)
    {
        // Example: "a, b,c" yields {"a","b","c"}; null or empty yields null.
        return string.IsNullOrEmpty(affected) ? null :
            new HashSet<string>(affected.Split(',').Select(x => x.Trim()));
    }

    private bool m_StartWasBlockedByCondition;

    protected abstract void PerformStart();
    protected abstract bool PerformUpdate(float deltaTime);

    protected abstract bool DoTryMerge(EffectBehaviour other);

    public EffectBehaviour(Dictionary<string,string> param, float duration)
    {
        m_Duration = duration;

        // When both include and exclude are given, include wins; with neither, the list stays null
        // and the inclusion type keeps its default, Include.
        if (param.ContainsKey("include"))
        {
            m_Affected = ParseAffected(param["include"]);
            m_InclusionType = InclusionType.Include;
        }
        else if (param.ContainsKey("exclude"))
        {
            m_Affected = ParseAffected(param["exclude"]);
            m_InclusionType = InclusionType.Exclude;
        }

        // Optional parameter
        if (param.ContainsKey("condition"))
            m_Condition = EffectCondition.Create(m_ConditionString = param["condition"]);
        else
            m_Condition = EffectCondition.True();
    }

    // Used in clients for deserialization
    public EffectBehaviour(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        // Fields are read in the same order Serialize writes them; the condition string is read
        // only from streams at or above the ConditionToEffectBehaviour version.
        m_Duration = reader.ReadSingle();
        Active = reader.ReadBoolean();
        m_InclusionType = (InclusionType)reader.ReadByte();
        m_Affected = ParseAffected(reader.ReadString());

        // Optional parameter
        if (formatVersion >= KeyValueStorage.FormatVersion.ConditionToEffectBehaviour)
        {
            m_ConditionString = reader.ReadString();
            m_Condition = EffectCondition.Create(m_ConditionString);
        }
        else
            m_Condition = EffectCondition.True();
    }

    public virtual void Serialize(NetworkWriter writer)
    {
        writer.Write(m_Duration);
        writer.Write(Active);

        writer.Write((byte)m_InclusionType);
        // The list is joined with ", ", and ParseAffected trims each entry, so the set comes back
        // unchanged.
        if (m_Affected != null)
            writer.Write(string.Join(", ", m_Affected.ToArray()));
        else
            writer.Write("");

        // FormatVersion.ConditionToEffectBehaviour
        writer.Write(m_ConditionString);
    }

    public virtual void Init(IActor actor)
    {
        // Must run before Perform, Update or Done; each of them does nothing while no actor is
        // bound.
        m_Actor = actor;
    }

    public void Perform()
    {
        if (m_Actor == null) return;

        // If list is null or the actor passes the inclusion rule
        if (m_Affected == null ||
            (m_InclusionType == InclusionType.Include && m_Affected.Contains(m_Actor.id)) ||
            (m_InclusionType == InclusionType.Exclude && !m_Affected.Contains(m_Actor.id)))
        {
            // Active is set even when the condition fails, so Update keeps polling the condition
            // afterwards.
            Active = true;

            if (m_Condition.IsTrue(m_Actor))
            {
                PerformStart();
            }
            else
            {
                // Defers PerformStart to the first Update tick on which the condition holds.
                m_StartWasBlockedByCondition = true;
            }
        }
    }

    /// <summary>
    /// Tick of an effect
    /// </summary>
    /// <returns>Returns true if effect behaviour should be finished</returns>
    public bool Update(float deltaTime)
    {
        if (m_Actor == null)
            return false;

        // A false condition pauses the behaviour: PerformUpdate is skipped, and the false return
        // means keep running, not finish.
        if (!Active) return false;

        if (m_Condition.IsTrue(m_Actor))
        {
            if (m_StartWasBlockedByCondition)
            {
                PerformStart();
                m_StartWasBlockedByCondition = false;
            }

            return PerformUpdate(deltaTime);
        }

        return false;
    }

    public virtual void Done()
    {
        if (m_Actor == null)
            return;

        Active = false;
    }

    public bool TryMerge(EffectBehaviour other)
    {
        // Merging needs the same runtime type and an exactly equal duration before the subclass is
        // asked; on success this instance takes the other's Active flag.
        var result = this.GetType() == other.GetType()
            && m_Duration == other.m_Duration
            && DoTryMerge(other);

        if (result)
            Active = other.Active;

        return result;
    }

    public static EffectBehaviour CreateBehaviour(Dictionary<string,string> param, float duration)
    {
        // Dispatches on the "id" entry; the text "HitEffect" maps to AdditionalHitEffect. A
        // dictionary without an "id" key throws KeyNotFoundException from the indexer.
        switch (param["id"])
        {
            case "Stat": return new StatEffect(param, duration);
            case "Block": return new BlockEffect(param, duration);
            case "Action": return new ActionEffect(param, duration);
            case "Conditional": return new ConditionalEffect(param, duration);
            case "Additional": return new AdditionalEffect(param, duration);
            case "Skill": return new SkillEffect(param, duration);
            case "AddAura": return new AddAuraEffect(param, duration);
            case "HitEffect": return new AdditionalHitEffect(param, duration);
            default:
                throw new InvalidOperationException("Unknown behaviour id: " + param["id"]);
        }
    }

    public static void SerializeBehaviour(NetworkWriter writer, EffectBehaviour behaviour)
    {
        EffectBehaviourType type;
        // The first is-check that matches picks the tag, so an object that matches more than one
        // check gets the earlier tag.
        if (behaviour is StatEffect) type = EffectBehaviourType.Stat;
        else if (behaviour is BlockEffect) type = EffectBehaviourType.Block;
        else if (behaviour is ActionEffect) type = EffectBehaviourType.Action;
        else if (behaviour is ConditionalEffect) type = EffectBehaviourType.Conditional;
        else if (behaviour is AdditionalEffect) type = EffectBehaviourType.Additional;
        else if (behaviour is SkillEffect) type = EffectBehaviourType.Skill;
        else if (behaviour is AddAuraEffect) type = EffectBehaviourType.AddAura;
        else if (behaviour is AdditionalHitEffect) type = EffectBehaviourType.AdditionalHitEffect;
        else throw new NotImplementedException(string.Format("Serialization for {0} is not implemented!", behaviour.GetType().Name));

        // The tag comes before the body so that DeserializeBehaviour can choose the constructor
        // before reading any fields.
        writer.Write((byte)type);
        behaviour.Serialize(writer);
    }

    public static EffectBehaviour DeserializeBehaviour(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        var type = (EffectBehaviourType)reader.ReadByte();
        switch (type)
        {
            case EffectBehaviourType.Stat: return new StatEffect(reader, formatVersion);
            case EffectBehaviourType.Block: return new BlockEffect(reader, formatVersion);
            case EffectBehaviourType.Action: return new ActionEffect(reader, formatVersion);
            case EffectBehaviourType.Conditional: return new ConditionalEffect(reader, formatVersion);
            case EffectBehaviourType.Additional: return new AdditionalEffect(reader, formatVersion);
            case EffectBehaviourType.Skill: return new SkillEffect(reader, formatVersion);
            case EffectBehaviourType.AddAura: return new AddAuraEffect(reader, formatVersion);
            case EffectBehaviourType.AdditionalHitEffect: return new AdditionalHitEffect(reader, formatVersion);
            default:
                // A byte that names an enum member without a case throws NotImplementedException;
                // any other byte throws a general Exception.
                if (Enum.IsDefined(typeof(EffectBehaviourType), type))
                    throw new NotImplementedException(string.Format("Deserialization for {0} is not implemented!", type));

                throw new Exception("Invalid EffectBehaviourType!");
        }
    }
}

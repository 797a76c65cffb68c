/*
 * Harvestable world resource that turns hits into extracted amounts. ReceiveGetHitCmd stores the
 * attacker in the synced data. It rolls a damage value scaled by the attacker's extraction stat.
 * It reports the whole-number part to achievements and to the attacker's inventory, then lets the
 * base class apply the damage. A hit that would leave the resource at or below a fifth of its
 * maximum health takes all remaining health instead. AuthThrowBonus scatters that fifth, scaled by
 * the last attacker's stat, as item stacks thrown around the capsule collider over several frames.
 */
using System.Collections;
using System.Collections.Generic;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Network data that adds the UID of the most recent attacker to the base object data;
/// GetExtractionFactor callers and the achievement counters read it back.
/// </summary>
public class BaseResourceData : ObjectModelData
{
    public KeyValueStorage.UID LastAttacker;
    public override NetObjects.NetDataType DataType { get { return NetObjects.NetDataType.BaseResource; } }

    /// <summary>
    /// Writes LastAttacker as a uint after the base fields; Deserialize must read it in the same
    /// position.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write((uint)LastAttacker);
    }

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        LastAttacker = (KeyValueStorage.UID)reader.ReadUInt32();
    }
}

public abstract class BaseResource : BaseResource<BaseResourceData> { }

public abstract class BaseResource<T> : ObjectModel<T>, IBaseResource
    where T : BaseResourceData, new()
{
    [FormerlySerializedAs("type")]
    [SerializeField]
    private ResourceType m_ResourceType;

    protected virtual ResourceType ResourceType { get { return m_ResourceType; } }

    /// <summary>
    /// False for the four harvest types, so each hit on those yields at least one unit; for every
    /// other type a hit may yield zero.
    /// </summary>
    private bool AllowsZeroExtraction
    {
        get
        {
            var resType = ResourceType;
            return !(resType == ResourceType.Wood 
                        || resType == ResourceType.Stone 
                        || resType == ResourceType.Crystal 
                        || resType == ResourceType.DarkCrystal);
        }
    }

    public override bool CanReceiveCriticalHit { get { return false; } }

    protected virtual string NothingExtractedMind { get { return ""; } }

    /// <summary>
    /// Turns the attacker's percent stat for this resource type into a multiplier: a stat value of
    /// 150 gives 1.5. A missing attacker, a type outside the four harvest types, or a missing stat
    /// each log and fall back to 1.
    /// </summary>
    public float GetExtractionFactor(KeyValueStorage.UID attackerUid)
    {
        IStatHolder attacker = Locator.ObjectCreator.Get<IStatHolder>(attackerUid);
        if (attacker == null)
        {
            Debug.LogWarningFormat("Couldn't find attacker {0}", attackerUid);
            return 1.0f;
        }

        Stat extractionStat;

        switch (ResourceType)
        {
            case ResourceType.Wood:
                extractionStat = attacker.GetStat(StatType.WoodExtraction);
                break;
            case ResourceType.Stone:
                extractionStat = attacker.GetStat(StatType.StoneExtraction);
                break;
            case ResourceType.Crystal:
                extractionStat = attacker.GetStat(StatType.CrystalExtraction);
                break;
            case ResourceType.DarkCrystal:
                extractionStat = attacker.GetStat(StatType.DarkCrystalExctraction);
                break;
            default:
                Debug.LogError("Unknown resource type: " + ResourceType);
                return 1.0f;
        }

        if (extractionStat == null)
        {
            Debug.LogWarningFormat("Couldn't get extraction stat for {0} from {1}", ResourceType, attacker.gameObject.name);
            return 1.0f;
        }
        return extractionStat.value / 100.0f;
    }

    /// <summary>
    /// Only wood and stone send a counter; other types send nothing. The receiver is LastAttacker,
    /// so this must run after ReceiveGetHitCmd has stored the current attacker.
    /// </summary>
    private void AuthUpdateAchievement(int extracted)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Cant update achievement counter without authority!");
            return;
        }

        switch (ResourceType)
        {
            case ResourceType.Wood:
                SendCommand<AchievCounterUpdatedCmd>(new AchievCounterUpdatedCmd()
                {
					Receiver = (uint)(this.Data as BaseResourceData).LastAttacker,
                    AchievType = AchievementType.WOOD,
                    Counter = extracted,
                });
                break;
            case ResourceType.Stone:
                SendCommand<AchievCounterUpdatedCmd>(new AchievCounterUpdatedCmd()
                {
					Receiver = (uint)(this.Data as BaseResourceData).LastAttacker,
                    AchievType = AchievementType.STONE,
                    Counter = extracted,
                });
                break;
        }
    }

    /// <summary>
    /// Bounds of the random per-hit roll before the extraction factor, and the fraction of maximum
    /// health that both marks the finishing threshold and sizes the bonus drop.
    /// </summary>
    static float min = 1.2f;
    static float max = 1.9f;
    static float bonusResourceFactor = 0.2f;

    /// <summary>
    /// Splits a total into whole stacks, carrying each stack's fractional remainder forward until
    /// it adds up to a whole unit on a later stack. E.g. 4 stacks of 10: stackFloat 2.5, leftover
    /// goes 0.5, 1.0, 0.5, 1.0, giving 2, 3, 2, 3.
    /// </summary>
    private static IEnumerable<int> DistributeStacks(int stacks, float total)
    {
        float stackFloat = total / stacks;
        int stackBase = Mathf.FloorToInt(stackFloat);
        float leftoverFloat = 0;
        for (int i = 0; i < stacks; i++)
        {
            int stack = stackBase;
            leftoverFloat += (stackFloat - stackBase);
            if (leftoverFloat >= 1)
            {
                int leftoverInt = Mathf.FloorToInt(leftoverFloat);
                leftoverFloat -= leftoverInt;
                stack += leftoverInt;
            }
            yield return stack;
        }
    }

    /// <summary>
    /// Stack count is four times the share of maximum health, rounded and clamped to 2..4. With
    /// HealthMax 100, an amount of 20 gives 0.8 and so 2 stacks, and 100 or more gives 4. Runs as a
    /// coroutine, so the object must stay active until all stacks are thrown.
    /// </summary>
    public void ThrowInStacks(float amount)
    {
        int stacks = Mathf.RoundToInt(Mathf.Clamp(4 * amount / HealthMax.value, 2, 4));
        StartCoroutine(Dropping(stacks, amount));
    }

    static readonly WaitForSeconds m_WaitDrop = new WaitForSeconds(0.2f);

    /// <summary>
    /// Throws each non-empty stack in a random horizontal direction turned into the object's frame,
    /// waiting 0.2 s after each throw; empty stacks are skipped without a wait.
    /// </summary>
    IEnumerator Dropping(int stacks, float amount)
    {
        foreach (var stack in DistributeStacks(stacks, amount))
        {
            if (stack > 0)
            {
                float alpha = Random.Range(0.0f, 2 * Mathf.PI);
                Vector3 direction = new Vector3(Mathf.Sin(alpha), 0, Mathf.Cos(alpha));
                direction = transform.TransformDirection(direction);
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                if (capsule == null)
                {
                    Debug.LogWarning("Couldn't find capsule collider!", this);
                }
                // Starts 1.2 radii out from the rotated capsule center along the throw direction;
                // without a capsule it falls back to Vector3.zero.
                Vector3 throwPosition = capsule != null ? transform.rotation * capsule.center + direction * (capsule.radius * 1.2f) : Vector3.zero;
                Vector3 throwVelocity = direction * 0.1f;
                ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item(ResourceType.ToString(), stack), throwPosition, throwVelocity, this);
                yield return m_WaitDrop;
            }
        }
    }

    /// <summary>
    /// The attacker is stored and marked dirty first so the later achievement and inventory
    /// commands address it.
    /// </summary>
    protected override void ReceiveGetHitCmd(ObjModelGetHitCmd cmd)
    {
        (Data as BaseResourceData).LastAttacker = cmd.Attacker;
        SetDirty(null);

        // E.g. an extraction factor of 1.5 turns a roll of 1.6 into 2.4 damage, of which 2 units
        // are extracted.
        cmd.Damage = UnityEngine.Random.Range(min, max) * GetExtractionFactor(cmd.Attacker);
		int extractionAmount = Mathf.FloorToInt(cmd.Damage);
		if (!AllowsZeroExtraction)
			extractionAmount = Mathf.Max(1, extractionAmount);
        AuthUpdateAchievement(extractionAmount);

        float minimalHealth = HealthMax.value * bonusResourceFactor;
        // With HealthMax 100 the threshold is 20: at 21 health a hit of 1.5 would leave 19.5, so
        // damage becomes 21 and the hit empties the resource.
        if (Health.value - cmd.Damage <= minimalHealth)
            cmd.Damage = Health.value;

        base.ReceiveGetHitCmd(cmd);
        
        // A positive amount goes to the attacker's inventory as a ushort; zero can only occur for
        // non-harvest types and then sends a one-time thought if the subclass supplies one.
        if (extractionAmount > 0)
            SendCommand(new InvEatResourceCmd()
            {
                Receiver = (uint)cmd.Attacker,
                Extracted = (ushort)extractionAmount,
                ResourceType = ResourceType,
                Source = UID
            });
        else if (string.IsNullOrEmpty(NothingExtractedMind) == false)
        {
            SendCommand(new ThinkCmdMsg()
            {
                Receiver = (uint)cmd.Attacker,
                ThinkId = NothingExtractedMind,
                Once = true
            });
        }

    }

    protected override void ReceiveGetHitRpc(ObjModelGetHitRpc rpc)
    {
        // Visual only: emits the particle named after the resource type plus "Hit" at the impact
        // point.
        HitParticles.Emit(ResourceType + "Hit", rpc.Point);
    }

    protected void AuthThrowBonus()
    {
        // Uses the same fraction of max health the finishing blow skips, scaled by the last
        // attacker's factor: HealthMax 100 and factor 1.5 give 30.
        float bonus = HealthMax.value * bonusResourceFactor * GetExtractionFactor(Data.LastAttacker);
        Debug.Log("Throwing bonus resource: " + bonus);
        ThrowInStacks(bonus);
    }

    /// <summary>
    /// Throws one given item with the same direction and position rule as Dropping, at once rather
    /// than over frames.
    /// </summary>
    protected void AuthThrowItem(Item item)
    {
        float alpha = Random.Range(0.0f, 2 * Mathf.PI);
        Vector3 direction = new Vector3(Mathf.Sin(alpha), 0, Mathf.Cos(alpha));
        direction = transform.TransformDirection(direction);
        CapsuleCollider capsule = GetComponent<CapsuleCollider>();
        if (capsule == null)
        {
            Debug.LogWarning("Couldn't find capsule collider!", this);
        }
        Vector3 throwPosition = capsule != null ? transform.rotation * capsule.center + direction * (capsule.radius * 1.2f) : Vector3.zero;
        Vector3 throwVelocity = direction * 0.1f;
        ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, item, throwPosition, throwVelocity, this);
    }
}

/*
 * Drives a networked AI creature: on the side holding authority, a coroutine wakes every 0.1 s,
 * asks an ordered array of state factories which one applies, and runs one step of the chosen
 * state. Each candidate object is classed as friend, ally, easy enemy, hard enemy or neutral. The
 * class comes from its owner relationship, its Attractor and a buffer of recent attackers that
 * count for 10 s. Per-frame caches hold the visible targets and the hard and easy enemy lists
 * sorted by distance, and the factories read from them. Changing the current state detaches and
 * disposes the old one, attaches the new one and restarts the update coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;
using UnityEngine.AI;
using NetObjects;
using Debug = UnityEngine.Debug;


/// <summary>
/// Data is a CreatureHolderData; the owner, follower, last attacker and domestication flag read
/// here all live in it, and writes to it are followed by SetDirty.
/// </summary>
public class Creature : AIWalker<CreatureHolderData>
{
    #region Fields

    /// <summary>
    /// Scratch lists reused from frame to frame, so the getters below hand out the same list
    /// object, refilled when the frame changes.
    /// </summary>
    private List<IObjectModel> m_CachedVisibleTargets = new List<IObjectModel>();
    private List<IObjectModel> m_CachedClosestHardEnemies = new List<IObjectModel>();
    private List<IObjectModel> m_CachedClosestEasyEnemies = new List<IObjectModel>();
    /// <summary>
    /// Shared scratch slot written by several loops below; it carries no meaning between calls.
    /// </summary>
    private IObjectModel m_CachedModel;

    /// <summary>
    /// Frame stamps for the cached lists; each getter rebuilds its list only when its stamp differs
    /// from Time.frameCount, so the work happens at most once per frame.
    /// </summary>
    private int m_VisibleTargetsFrame = 0;

    /// <summary>
    /// Comparers are built on first use and kept; they capture this creature's transform and read
    /// its live position at each comparison.
    /// </summary>
    private Comparison<IObjectModel> m_ClosestHardComparer;
    private int m_ClosestHardFrame = 0;

    private Comparison<IObjectModel> m_ClosestEasyComparer;
    private int m_ClosestEasyFrame = 0;

    /// <summary>
    /// Built in Awake; yields the first visible target classed as Friend.
    /// </summary>
    private PeriodicCache<IObjectModel> m_ClosestFriendCache;

    private List<IObjectModel> VisibleTargets
    {
        get
        {
            // The owner is added first, so the friend lookup in Awake, which stops at the first
            // Friend it meets, picks a living owner before any other friend.
            if (m_VisibleTargetsFrame != Time.frameCount)
            {
                m_CachedVisibleTargets.Clear();

                var owner = Owner;
                if (owner != null && !owner.Dead)
                {
                    m_CachedVisibleTargets.Add(owner);
                }

                // An object can enter this list more than once, for example as both a temporary
                // enemy and a vision target; the hard and easy lists built from it keep such
                // repeats.
                var targets = TemporaryEnemies;
                foreach (var tempEnemy in targets)
                {
                    m_CachedModel = tempEnemy.AsReference();
                    if (m_CachedModel != null && !m_CachedModel.Dead)
                    {
                        m_CachedVisibleTargets.Add(m_CachedModel);
                    }
                }

                foreach (var attrac in Vision.VisibleTargets)
                {
                    m_CachedModel = attrac.Model;
                    if (m_CachedModel != null && !m_CachedModel.Dead)
                    {
                        m_CachedVisibleTargets.Add(m_CachedModel);
                    }
                }

                // Touch is only assigned when the creature has several detections, hence the null
                // check.
                if (Touch != null)
                {
                    foreach (var attrac in Touch.VisibleTargets)
                    {
                        m_CachedModel = attrac.Model;
                        if (m_CachedModel != null && !m_CachedModel.Dead)
                        {
                            m_CachedVisibleTargets.Add(m_CachedModel);
                        }
                    }
                }

                m_VisibleTargetsFrame = Time.frameCount;
            }
            return m_CachedVisibleTargets;
        }
    }

    protected List<IObjectModel> ClosestHardEnemies
    {
        get
        {
            // Keeps HardEnemy entries only and sorts them nearest first; ClosestHardEnemy and the
            // escape factories read them in this order.
            if (m_ClosestHardFrame != Time.frameCount)
            {
                if (m_ClosestHardComparer == null)
                {
                    m_ClosestHardComparer = (IObjectModel x, IObjectModel y) =>
                    {
                        // Squared magnitudes give the same order as real distances without a
                        // square root; the result is -1 when x is strictly closer and 1 otherwise.
                        if ((x.Position - transform.position).sqrMagnitude < (y.Position - transform.position).sqrMagnitude)
                        {
                            return -1;
                        }
                        return 1;
                    };
                }

                m_CachedClosestHardEnemies.Clear();
                for (int i = 0; i < VisibleTargets.Count; ++i)
                {
                    var item = VisibleTargets[i];
                    if (MyTargetType(item) == TargetType.HardEnemy)
                    {
                        m_CachedClosestHardEnemies.Add(item);
                    }
                }

                m_CachedClosestHardEnemies.Sort(m_ClosestHardComparer);

                m_ClosestHardFrame = Time.frameCount;
            }

            return m_CachedClosestHardEnemies;
        }
    }

    /// <summary>
    /// Added to the squared distance of targets that hold network authority, which moves them
    /// forward: one at squared distance 9 scores 3.75 and sorts ahead of a non-authority target at
    /// squared distance 4.
    /// </summary>
    private const float AUTH_BIAS = -5.25f;
    public List<IObjectModel> ClosestEasyEnemies
    {
        get
        {
            if (m_ClosestEasyFrame != Time.frameCount)
            {
                if (m_ClosestEasyComparer == null)
                {
                    m_ClosestEasyComparer = (IObjectModel x, IObjectModel y) =>
                    {
                        // Null operands compare as greater; equal scores return 0.
                        if (x == null || y == null)
                        {
                            return 1;
                        }

                        float xPower = (x.Position - transform.position).sqrMagnitude + (x.HasAuthority ? AUTH_BIAS : 0);
                        float yPower = (y.Position - transform.position).sqrMagnitude + (y.HasAuthority ? AUTH_BIAS : 0);

                        if (xPower < yPower)
                        {
                            return -1;
                        }

                        return xPower > yPower ? 1 : 0;
                    };
                }

                m_CachedClosestEasyEnemies.Clear();
                for (int i = 0; i < VisibleTargets.Count; ++i)
                {
                    var item = VisibleTargets[i];
                    if (MyTargetType(item) == TargetType.EasyEnemy)
                    {
                        m_CachedClosestEasyEnemies.Add(item);
                    }
                }

                // An owned creature whose id contains "Wolf" also takes every entry of the owner's
                // LastEnemies, whatever its age. Entries that are dead, the owner, a Friend or
                // Ally, or already listed are skipped.
                if (HasOwner && Owner != null && id.Contains("Wolf"))
                {
                    foreach (var lastData in Owner.LastEnemies)
                    {
                        m_CachedModel = lastData.Key.AsReference();
                        if (m_CachedModel != null && !m_CachedModel.Dead)
                        {
                            var type = MyTargetType(m_CachedModel);
                            if (!m_CachedModel.Dead && m_CachedModel != Owner && type != TargetType.Friend && type != TargetType.Ally && !m_CachedClosestEasyEnemies.Contains(m_CachedModel) && m_CachedModel != null)
                            {
                                m_CachedClosestEasyEnemies.Add(m_CachedModel);
                            }
                        }
                    }
                }

                // List.Sort reports a throwing comparer as InvalidOperationException, and a
                // destroyed Unity object raises MissingReferenceException. When either is caught
                // the frame stamp is not updated, so the next read in the same frame rebuilds the
                // list.
                try
                {
                    m_CachedClosestEasyEnemies.Sort(m_ClosestEasyComparer);

                    m_ClosestEasyFrame = Time.frameCount;
                }
                catch (MissingReferenceException) { }
                catch (InvalidOperationException) { }
            }

            return m_CachedClosestEasyEnemies;
        }
    }

    protected IObjectModel ClosestFriend
    {
        get
        {
            return m_ClosestFriendCache.GetValue();
        }
    }

    protected IObjectModel ClosestEasyEnemy
    {
        get
        {
            // The second read of ClosestEasyEnemies in this expression hits the per-frame cache
            // unless the sort failed.
            return ClosestEasyEnemies.Count > 0 ? ClosestEasyEnemies[0] : null;
        }
    }

    protected IObjectModel ClosestHardEnemy
    {
        get
        {
            return ClosestHardEnemies.Count > 0 ? ClosestHardEnemies[0] : null;
        }
    }

    public KeyValueStorage.UID OwnerUID
    {
        get
        {
            return Data.OwnerUID;
        }
    }

    public bool HasOwner
    {
        get
        {
            return OwnerUID.IsValid;
        }
    }

    public bool HasFollower
    {
        get
        {
            return Data.FollowerUID.IsValid;
        }
    }

    public CreatureDirectFollower Follower
    {
        get
        {
            // Caches the follower in m_Follower once found; a null lookup is tried again on the
            // next read.
            return m_Follower ?? (m_Follower = Locator.ObjectCreator.Get<CreatureDirectFollower>(Data.FollowerUID));
        }
    }

    public Player Owner
    {
        get
        {
            // Looked up through the object creator on every read, so it is null when the owner UID
            // is valid but no such Player object exists.
            if (!HasOwner)
            {
                return null;
            }
            return Locator.ObjectCreator.Get<Player>(OwnerUID);
        }
    }

    public CreatureDirectFollower m_Follower;

    //Controls how long the enemy remains unfriendly
    const float temporaryEnemyDuration = 10f;
    /// <summary>
    /// Time.time of the last UpdateTemporaryEnemies pass, so the pass runs once per frame time.
    /// </summary>
    float lastTemporaryEnemiesUpdate = 0f;

    public void AddTemporaryEnemy(KeyValueStorage.UID enemy)
    {
        // Only the authority records attackers, and only attackers that resolve to a Player; hits
        // from non-player sources leave the buffer as it was.
        if (HasAuthority)
        {
            if (Locator.ObjectCreator.Get<Player>(enemy) == null)
            {
                return;
            }

            var newEnemy = new KeyValuePair<NetWeakReference<IObjectModel>, float>(new NetWeakReference<IObjectModel>(this, enemy), Time.time);
            int idx = m_TemporaryEnemiesBuffer.FindIndex(a => a.Key != null && a.Key.AsReference() == newEnemy.Key.AsReference());

            // The entry pairs a weak reference with the hit time; the predicate given to Add
            // matches an entry that resolves to the same object.
            m_TemporaryEnemiesBuffer.Add(newEnemy, (a) => a.Key != null && a.Key.AsReference() != null && a.Key.AsReference().Equals(newEnemy.Key.AsReference()));

            // Prunes and refreshes straight away, unless a pass already ran at this Time.time.
            UpdateTemporaryEnemies();
        }
    }

    void UpdateTemporaryEnemies()
    {
        // Time.time stays constant within a frame, so this guard limits the pass to once per
        // frame.
        if (lastTemporaryEnemiesUpdate == Time.time)
        {
            return;
        }

        lastTemporaryEnemiesUpdate = Time.time;

        // Drops entries whose weak reference no longer resolves; the index steps back after a
        // removal so the element that shifted into slot i is still checked.
        for (var i = 0; i < m_TemporaryEnemiesBuffer.Count; ++i)
        {
            if (m_TemporaryEnemiesBuffer[i].Key.AsReference() == null)
            {
                m_TemporaryEnemiesBuffer.RemoveAt(i);
                --i;
            }
        }

        // Walks the buffer in order and stops after the first entry whose object's Attractor is
        // among Vision's attractors; only that entry's time is reset to now. With attackers A and
        // B both in view, only A is refreshed and B still expires 10 s after its own time.
        bool haveToUpdateTemporaryEnemies = false;

        for (var i = 0; i < m_TemporaryEnemiesBuffer.Count; ++i)
        {
            if (haveToUpdateTemporaryEnemies)
            {
                break;
            }

            foreach (var attractor in Vision)
            {
                if (attractor != null && m_TemporaryEnemiesBuffer[i].Key != null && !m_TemporaryEnemiesBuffer[i].Key.AsReference().Equals(null) && attractor == m_TemporaryEnemiesBuffer[i].Key.AsReference().GetComponent<Attractor>())
                {
                    haveToUpdateTemporaryEnemies = true;
                    m_TemporaryEnemiesBuffer[i] = new KeyValuePair<NetWeakReference<IObjectModel>, float>(m_TemporaryEnemiesBuffer[i].Key, Time.time);
                    break;
                }
            }
        }
    }

    float m_LastTempEnemiesUpdateTime;
    List<NetWeakReference<IObjectModel>> m_CachedTempEnemies = new List<NetWeakReference<IObjectModel>>();

    /// <summary>
    /// Circular buffer of recent attackers, each paired with the time it was hit or last refreshed;
    /// capacity 20. OnAuthority replaces it with an empty one whenever authority is gained.
    /// </summary>
    CircleBuffer<KeyValuePair<NetWeakReference<IObjectModel>, float>> m_TemporaryEnemiesBuffer = new CircleBuffer<KeyValuePair<NetWeakReference<IObjectModel>, float>>(20);

    [SerializeField]
    private bool attacksTemporaryEnemies;

    IEnumerable<NetWeakReference<IObjectModel>> TemporaryEnemies
    {
        get
        {
            // Cached per Time.time, but an empty result is recomputed on every call within the
            // same frame because of the Count check.
            if (m_LastTempEnemiesUpdateTime == Time.time && m_CachedTempEnemies.Count > 0)
            {
                return m_CachedTempEnemies;
            }
            m_CachedTempEnemies.Clear();

            m_LastTempEnemiesUpdateTime = Time.time;

            //Player enemies
            var owner = Owner;
            if (owner != null)
            {
                foreach (var playerEnemy in owner.LastEnemies)
                {
                    // An entry counts while less than temporaryEnemyDuration has passed since its
                    // stored time: one stamped at 3.0 stays until Time.time reaches 13.0.
                    if (Time.time - playerEnemy.Value < temporaryEnemyDuration)
                    {
                        m_CachedTempEnemies.Add(playerEnemy.Key);
                    }
                }
            }

            // Runs before the buffer is read so stale references are gone and a visible attacker's
            // time is fresh.
            UpdateTemporaryEnemies();

            var cnt = m_TemporaryEnemiesBuffer.Count;
            // The count is read once after pruning; the loop below only reads entries and does not
            // change the buffer.
            for (var it = 0; it < cnt; ++it)
            {
                if (Time.time - m_TemporaryEnemiesBuffer[it].Value < temporaryEnemyDuration)
                {
                    m_CachedTempEnemies.Add(m_TemporaryEnemiesBuffer[it].Key);
                }
            }

            return m_CachedTempEnemies;
        }
    }

    public virtual TargetType MyTargetType(IObjectModel target)
    {
        // Classification used by every list and factory. Null or dead gives Neutral and the
        // creature itself gives Friend.
        if (target == null || target.Dead)
        {
            return TargetType.Neutral;
        }

        if (target == this)
        {
            return TargetType.Friend;
        }

        TargetType domesticateType = DomesticateCreatureTargetType(target);
        TargetType attrType = AttractorTargetType(target);

        // Non-actors are judged by their Attractor alone; the owner and temporary-enemy rules
        // apply to actors only.
        if (!(target is IActor))
        {
            return attrType;
        }

        TargetType tempEnemiesType = TemporaryEnemiesTargetType(target);
        return GetBest(domesticateType, attrType, tempEnemiesType);
    }

    private TargetType GetBest(TargetType domesticateType, TargetType attrType, TargetType tempEnemiesType)
    {
        // A Friend from any source wins. Otherwise a value is returned only when it is strictly
        // greater than both others in the enum's numeric order; in every other case the
        // temporary-enemy value is returned, including when the first two tie above it.
        if (domesticateType == TargetType.Friend || attrType == TargetType.Friend || tempEnemiesType == TargetType.Friend)
        {
            return TargetType.Friend;
        }

        if (domesticateType > attrType && domesticateType > tempEnemiesType)
        {
            return domesticateType;
        }

        if (attrType > domesticateType && attrType > tempEnemiesType)
        {
            return attrType;
        }

        return tempEnemiesType;
    }

    private TargetType DomesticateCreatureTargetType(IObjectModel target)
    {
        var owner = Owner;
        // Only an owned creature sorts players: its owner is a Friend and any other Player an
        // Ally. Unowned creatures and non-players get Neutral here.
        if (owner != null && target is Player)
        {
            if (owner != target)
            {
                return TargetType.Ally;
            }
            return TargetType.Friend;
        }
        return TargetType.Neutral;
    }

    private TargetType AttractorTargetType(IObjectModel target)
    {
        if (target == null)
        {
            return TargetType.Neutral;
        }

        // A destroyed Unity object behind the interface raises MissingReferenceException from
        // GetComponent; that case is treated as Neutral.
        try
        {
            Attractor attractor = target.GetComponent<Attractor>();
            return attractor == null ? TargetType.Neutral : attractor.GetTargetTypeForEnemy<CreatureHolderData>(this);
        }
        catch (MissingReferenceException)
        {
            return TargetType.Neutral;
        }
    }

    protected bool canAttack
    {
        get
        {
            return Control.CanAttack;
        }
    }

    virtual protected bool canSprint
    {
        get
        {
            // Needs attack permission and sprintCooldown seconds since the control's last sprint:
            // with the default 5 and a sprint at 20.0, the next one is allowed after 25.0.
            return Control.CanAttack && Time.time > Control.LastSprintTime + sprintCooldown;
        }
    }

    public Stat detection
    {
        get { return GetStat(StatType.Detection); }
    }

    public Stat experience
    {
        get { return GetStat(StatType.Experience); }
    }

    public Stat Satiety
    {
        get { return GetStat(StatType.Satiety); }
    }

    public float DistanceToTarget
    {
        get { return Vector3.Distance(Target.Position, transform.position); }
    }

    public bool isIgnoring
    {
        // Reads true for m_IngoreTime after being set to true, measured with StartTimeout().
        // Setting either value clears the target; false resets the stamp to 0.
        get { return StartTimeout() < lastIgnoreTime + m_IngoreTime; }
        set
        {
            AuthSetTarget(null);
            lastIgnoreTime = value ? Time.time : 0f;
        }
    }

    public bool CanRegen
    {
        // Regeneration waits m_IngoreTime after the last regen step, on the same StartTimeout()
        // clock.
        get { return StartTimeout() > m_LastRegenTime + m_IngoreTime; }
    }

    protected Stat escapeHealth
    {
        get { return GetStat(StatType.EscapeHealth); }
    }

    protected Stat attackRange
    {
        get { return GetStat(StatType.AttackRange); }
    }

    protected Stat sprintRange
    {
        get { return GetStat(StatType.SprintRange); }
    }

    protected float escapeRange
    {
        // Flee distance is 1.5 times detection: detection 10 gives escape runs of 15 units.
        get { return detection.value * 1.5f; }
    }

    public float ragdollTime = 5f;
    public float disappearTime = 2f;

    protected float idleSoundChance = 0.4f;

    protected float restTime = 6f;

    [SerializeField]
    protected float sprintCooldown = 5f;

    /// <summary>
    /// One shared wait object serves every tick of the update loop.
    /// </summary>
    protected WaitForSeconds waitUpdate = new WaitForSeconds(0.1f);

    protected string critStateEffectId = "CritState";
    protected float m_IngoreTime = 2f;

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check; FriendlyStateFactory
    /// subscribes in its constructor.
    /// </summary>
    protected event Action<Attractor> OnEatenSomething = a => { };
    /// <summary>
    /// Effect id looked for on the hunt target; a target carrying it is not sprinted at.
    /// </summary>
    protected string warming = "Warming";
    public bool canPatrolRandomly = true;

    public List<ItemDrop> drops;

    /// <summary>
    /// Let the torch-hit effects trigger random escape; without the matching flag, the effect alone
    /// does nothing.
    /// </summary>
    public bool escapeOnTorchHit;
    public bool escapeOnCrystalTorchHit;
    /// <summary>
    /// ReceiveGetHitCmd zeroes incoming damage before the base handler runs; the attacker is still
    /// recorded.
    /// </summary>
    public bool invincible;
    #endregion

    #region Football
    public bool IsInHunstState
    {
        get
        {
            return state != null && state.IsHuntState;
        }
    }
    #endregion

    #region State Logic

    /// <summary>
    /// A factory decides through Applicable whether its state should run now, and supplies that
    /// state through GetState.
    /// </summary>
    protected internal abstract class BaseStateFactory
    {
        protected readonly Creature bct;

        protected BaseState LastState;

        public abstract bool Applicable();

        protected abstract BaseState CreateState();

        public BaseStateFactory(Creature creature)
        {
            bct = creature;
        }

        /// <summary>
        /// Reuses the last state until it is disposed, by the state setter on a switch or by the
        /// state itself; a fresh instance is then created, which repeats its constructor's side
        /// effects such as stopping or setting a target.
        /// </summary>
        public BaseState GetState()
        {
            if (LastState != null && !LastState.Disposed)
            {
                return LastState;
            }
            return LastState = CreateState();
        }
    }

    /// <summary>
    /// Updating holds one step of behaviour and is run once per tick by the update loop, to
    /// completion, before the 0.1 s wait.
    /// </summary>
    protected internal abstract class BaseState : IDisposable
    {
        public readonly string name;

        protected readonly Creature bcu;

        public BaseState(string name, Creature creature)
        {
            this.name = name;
            this.bcu = creature;
        }

        public abstract System.Collections.IEnumerator Updating();

        public abstract bool InBattle();

        public abstract System.Collections.IEnumerator ReturnCall(Vector3 target);

        /// <summary>
        /// Adds the effect named after the state and the creature-specific one when the storage has
        /// them: for id "Wolf" in state "Hunt" it checks "Hunt" and "WolfHunt". Detach finishes the
        /// same pair.
        /// </summary>
        public virtual void Attach()
        {
            if (bcu.Locator.EffectStorage.Has(name))
            {
                bcu.CmdAddEffect(name);
            }
            if (bcu.Locator.EffectStorage.Has(bcu.id + name))
            {
                bcu.CmdAddEffect(bcu.id + name);
            }
        }

        public virtual void Detach()
        {
            if (bcu.Locator.EffectStorage.Has(name))
            {
                bcu.CmdFinishEffect(name);
            }
            if (bcu.Locator.EffectStorage.Has(bcu.id + name))
            {
                bcu.CmdFinishEffect(bcu.id + name);
            }
        }

        public override string ToString()
        {
            return name;
        }

        public virtual bool IsHuntState
        {
            get
            {
                return false;
            }
        }

        protected virtual void DoDispose()
        {

        }

        /// <summary>
        /// DoDispose runs only once, so a state that disposed itself can be disposed again by the
        /// state setter without repeating its cleanup.
        /// </summary>
        public void Dispose()
        {
            if (!Disposed)
            {
                DoDispose();
                Disposed = true;
            }
        }

        public bool Disposed { get; private set; }
    }

    BaseState currentState;
    protected BaseStateFactory[] StateFactories { get; private set; }

    /// <summary>
    /// Array order is priority: GetActualState takes the first factory whose Applicable is true.
    /// Idle always applies, so with this list some state is always chosen.
    /// </summary>
    protected virtual BaseStateFactory[] GenerateStateFactories()
    {
        // The three follow factories use radii 18 (this value), 10 (temporaryEnemyDuration used as
        // a distance) and 5, at falling priority, so a farther friend overrides more behaviours.
        float radius = 4f * 4.5f;
        return new BaseStateFactory[]
        {
            new FollowFriendsStateFactory(radius, this),
            new EscapeStateFactory(o => o.GetComponent<Player>() == null, this),
            new FriendlyStateFactory(this),
            new EscapeStateFactory(o => o.GetComponent<Player>() != null, this),
            new FollowFriendsStateFactory(temporaryEnemyDuration, this),
            new GrowlStateFactory(this),
            new RandomEscapeStateFactory(this),
            new EatStateFactory(this),
            new HuntStateFactory(this),
            new GoToSpecificPointStateFactory(this),
            new FollowFriendsStateFactory(5f, this),
            new PatrolStateFactory(this),
            new IdleStateFactory(this)
        };
    }

    protected BaseState state
    {
        get
        {
            return currentState;
        }
        set
        {
            // Assigning the current state again does nothing, so a reused undisposed state keeps
            // running without a loop restart.
            if (currentState == value)
            {
                return;
            }

            // Detach runs before Dispose, so effects and field-of-view changes are undone before
            // the subclass cleanup.
            if (currentState != null)
            {
                currentState.Detach();
                currentState.Dispose();
            }

            currentState = value;

            if (currentState != null)
            {
                currentState.Attach();
            }

            // Every real change restarts the update coroutine, which first waits a frame.
            RestartUpdate();
        }
    }

    #endregion

    #region Classes

    protected class FriendlyStateFactory : BaseStateFactory
    {
        /// <summary>
        /// The starting value keeps the factory inactive until the first domesticating meal.
        /// </summary>
        float lastEatTime = -float.MaxValue;
        const float friendlyTime = 10f;

        public FriendlyStateFactory(Creature creature)
            : base(creature)
        {
            // Only food marked Domesticate counts. If it sits on a Building with a valid owner,
            // that player's tutorial is notified, then the friendly window starts.
            creature.OnEatenSomething += food =>
            {
                if (food.Domesticate)
                {
                    KeyValueStorage.UID ownerUid = KeyValueStorage.UID.Invalid;
                    Building building = food.GetComponent<Building>();
                    if (building != null)
                    {
                        ownerUid = building.OwnerUID;
                    }

                    if (ownerUid.IsValid)
                    {
                        Player ownerPlayer = creature.Locator.ObjectCreator.Get<Player>(ownerUid);
                        if (ownerPlayer != null)
                        {
                            ownerPlayer.NewTutorial.CmdNotifyEvent(new TutorialEvent(TutorialEventType.AnimalEatsBait, creature.Id));
                        }
                    }

                    lastEatTime = Time.time;
                }
            };
        }

        public override bool Applicable()
        {
            // Applies for friendlyTime seconds after such a meal and only while unowned: a meal at
            // 30.0 keeps it applicable until 40.0.
            bool isFriendly = Time.time - lastEatTime < friendlyTime;
            return !bct.HasOwner && isFriendly;
        }

        protected override BaseState CreateState()
        {
            return new FriendlyState(bct);
        }
    }


    protected class FriendlyState : BaseState
    {
        public FriendlyState(Creature creature)
            : base("Friendly", creature)
        {
            // Entering stops movement and opens domestication; DoDispose closes it again when the
            // state is left.
            this.bcu.Stop();

            this.friendlyEnd = Time.time + friendlyTime;

            this.bcu.CanBeDomesticated = true;
        }

        protected override void DoDispose()
        {
            bcu.CanBeDomesticated = false;

            base.DoDispose();
        }

        public override bool InBattle()
        {
            return false;
        }

        readonly float friendlyEnd;
        const float friendlyTime = 10f;

        public override IEnumerator Updating()
        {
            yield break;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield return bcu.Finding(target, 0);
        }
    }


    protected class EscapeStateFactory : BaseStateFactory
    {
        readonly PeriodicCache<IObjectModel> enemyCache;
        readonly Func<IObjectModel, bool> escapeTargetFilter;
        float lastTimeSawEscapeTarget;

        public EscapeStateFactory(Creature creature)
            : this(null, creature)
        {

        }

        public EscapeStateFactory(Func<IObjectModel, bool> escapeTargetFilter, Creature creature)
            : base(creature)
        {
            this.escapeTargetFilter = escapeTargetFilter;

            // The lookup returns the nearest hard enemy that passes the filter, or simply the
            // nearest one when the filter is null; it is held in a PeriodicCache built with 0.4.
            this.enemyCache = new PeriodicCache<IObjectModel>(() =>
            {
                IObjectModel obj;

                var enemies = creature.ClosestHardEnemies;
                for (int i = 0; i < enemies.Count; ++i)
                {
                    obj = enemies[i];
                    if (escapeTargetFilter == null || escapeTargetFilter(obj))
                    {
                        return obj;
                    }
                }

                return null;
            }, 0.4f);
        }

        public override bool Applicable()
        {
            // Stays applicable for 2 s after the last sighting: an enemy last seen at 12.0 keeps
            // the creature escaping until 14.0.
            if (enemyCache.GetValue() != null)
            {
                lastTimeSawEscapeTarget = Time.time;
            }

            return (Time.time - lastTimeSawEscapeTarget) < 2f;
        }


        protected override BaseState CreateState()
        {
            // The cached enemy can be null during that 2 s tail; EscapeState.Updating then does
            // nothing.
            return new EscapeState(enemyCache.GetValue(), bct);
        }
    }

    protected class EscapeState : BaseState
    {
        readonly IObjectModel enemy;
        int fov;

        public EscapeState(IObjectModel enemy, Creature creature)
            : base("Escape", creature)
        {
            this.enemy = enemy;

            creature.Stop();
            creature.AuthSetTarget(null);
        }

        public override void Attach()
        {
            base.Attach();
            // Vision widens to a full circle while fleeing; the previous field of view is saved
            // here and restored in Detach.
            fov = bcu.Vision.FieldOfView;
            bcu.Vision.FieldOfView = 360;
        }

        public override System.Collections.IEnumerator Updating()
        {
            // Picks a new point only when no path is active, escapeRange units straight away from
            // the enemy: an enemy 3 units east with escapeRange 15 sends it to a point 15 units
            // west.
            if (bcu.HasPath || enemy == null)
            {
                yield break;
            }

            Vector3 direction = bcu.Position - enemy.Position;

            yield return bcu.Finding(bcu.Position + direction.normalized * bcu.escapeRange, 0.25f);
        }

        public override void Detach()
        {
            base.Detach();
            bcu.Vision.FieldOfView = fov;
        }

        public override bool InBattle()
        {
            return false;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield break;
        }
    }


    protected class FollowFriendsStateFactory : BaseStateFactory
    {
        readonly float radius;

        public FollowFriendsStateFactory(float radius, Creature creature)
            : base(creature)
        {
            this.radius = radius;
        }

        public override bool Applicable()
        {
            if (bct.Owner == null)
            {
                return false;
            }

            // Squared distances are compared, so radius 18 means 324. With no friend the follow
            // position equals the creature's own position, the distance is zero and this returns
            // false.
            if ((bct.FriendFollowPosition() - bct.Position).sqrMagnitude <= Mathf.Pow(radius, 2f))
            {
                return false;
            }

            return true;
        }

        protected override BaseState CreateState()
        {
            return new FollowFriendsState(radius, bct);
        }
    }


    protected class FollowFriendsState : BaseState
    {
        float friendPatrolInnerRadius = 4f;
        float friendFindingInterval = 0.5f;

        public FollowFriendsState(float radius, Creature creature)
            : base("FollowFriends", creature)
        {
            creature.AuthSetTarget(null);
        }

        public override bool InBattle()
        {
            return false;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield break;
        }

        public override IEnumerator Updating()
        {
            if (bcu.HasPath)
            {
                yield break;
            }

            // Wanders to a random point within 4 units of the follow position once the current
            // path ends.
            Vector3 newPosition = Vector3Extension.Random(bcu.FriendFollowPosition(), friendPatrolInnerRadius);

            yield return bcu.Finding(newPosition, friendFindingInterval);
        }
    }


    protected class GrowlStateFactory : BaseStateFactory
    {
        public GrowlStateFactory(Creature creature)
            : base(creature)
        {
        }

        private Attractor GrowlTarget()
        {
            if (bct.Smell == null)
            {
                return null;
            }

            // Needs a smell detection and takes the first HardEnemy in smell's distance order.
            return bct.Smell.VisibleTargetsDistanceOrdered.FirstOrDefault(a => bct.MyTargetType(a.Model) == TargetType.HardEnemy);
        }

        public override bool Applicable()
        {
            return bct.HasOwner && GrowlTarget() != null;
        }

        protected override BaseState CreateState()
        {
            return new GrowlState(GrowlTarget(), bct);
        }
    }


    protected class GrowlState : BaseState
    {
        readonly Attractor target;

        public GrowlState(Attractor target, Creature creature)
            : base("Growl", creature)
        {
            this.target = target;

            // Growling starts in the constructor and stops in DoDispose; Updating has nothing to
            // do meanwhile.
            creature.Stop();
            creature.AuthGrowlStart();
        }

        public override bool InBattle()
        {
            return true;
        }

        protected override void DoDispose()
        {
            base.DoDispose();
            bcu.AuthGrowlStop();
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield break;
        }

        public override IEnumerator Updating()
        {
            yield break;
        }
    }


    protected class PatrolStateFactory : BaseStateFactory
    {
        float lastPatrolStartTime;
        const float startPeriod = 10f;
        const float duration = 6f;

        public PatrolStateFactory(Creature creature)
            : base(creature)
        {

        }

        protected override BaseState CreateState()
        {
            lastPatrolStartTime = Time.time;
            return new PatrolState(bct);
        }

        private PatrolState LastPatrolState
        {
            get
            {
                return LastState as PatrolState;
            }
        }

        public override bool Applicable()
        {
            var LastRestState = LastPatrolState;

            float now = Time.time;

            // An ongoing patrol continues while it is the current state and younger than duration
            // (6 s), and a new one may start once more than startPeriod (10 s) has passed since
            // the last start. Started at 20.0, it patrols until 26.0, falls to lower factories
            // until 30.0, then starts again. With lastPatrolStartTime at 0, the first patrol waits
            // until Time.time passes 10.
            bool isInRest = LastRestState != null && bct.state == LastRestState && now - LastRestState.startTime < duration;
            bool haveToRest = now - lastPatrolStartTime > startPeriod;

            return bct.canPatrolRandomly && (isInRest || haveToRest);
        }
    }


    protected class PatrolState : BaseState
    {
        public readonly float startTime;

        public PatrolState(Creature creature)
            : base("Patrol", creature)
        {
            creature.AuthSetTarget(0);
            creature.Stop();
            startTime = Time.time;
        }

        protected virtual float PatrolRange()
        {
            // Patrol points are drawn within the detection value around the current position;
            // subclasses may override the range.
            return this.bcu.detection.value;
        }

        public override IEnumerator Updating()
        {
            if (bcu.HasPath)
            {
                yield break;
            }

            yield return bcu.Finding(Vector3Extension.Random(bcu.Position, PatrolRange()), 0);
        }

        public override bool InBattle()
        {
            return false;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield return bcu.Finding(target, 0);
        }
    }


    protected class IdleStateFactory : BaseStateFactory
    {
        public IdleStateFactory(Creature creature)
            : base(creature)
        {
        }

        public override bool Applicable()
        {
            return true;
        }

        protected override BaseState CreateState()
        {
            return new IdleState(bct);
        }
    }


    protected class IdleState : BaseState
    {
        readonly float idleEnd;
        const float idleTime = 5f;

        public IdleState(Creature creature)
            : base("Idle", creature)
        {
            creature.Stop();

            // Idle sound plays with probability idleSoundChance, 0.4 by default.
            if (UnityEngine.Random.value < creature.idleSoundChance)
            {
                creature.Sound.CmdPlay(SoundType.Idle, temporaryEnemyDuration);
            }

            // Idle length is 5 s scaled by 0.5 to 1.5, so between 2.5 and 7.5 s.
            idleEnd = Time.time + idleTime * (0.5f + UnityEngine.Random.value);
        }

        public override IEnumerator Updating()
        {
            yield break;
        }

        public override bool InBattle()
        {
            return false;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield return bcu.Finding(target, 0);
        }
    }


    protected class EatStateFactory : BaseStateFactory
    {
        public EatStateFactory(Creature creature)
            : base(creature)
        {

        }

        private Attractor PotentialFood()
        {
            if (bct.HasOwner && bct.Owner != null)
            {
                // For an owned creature, an owner LastEnemies entry with a stored value below 0.1
                // blocks eating. FirstOrDefault on pairs yields a default pair with a null Key
                // when nothing matches, which is what the Key check detects.
                if (bct.Owner.LastEnemies.FirstOrDefault((KeyValuePair<NetWeakReference<IObjectModel>, float> a) => a.Value < 0.1f && a.Key != null).Key != null)
                {
                    return null;
                }
            }
            return FindNearestFood();
        }

        private Attractor FindNearestFood()
        {
            Stat attackRange = bct.attackRange;
            if (attackRange != null)
            {
                // The shared easy list is sorted nearest first with the authority bias, so the
                // scan stops at the first entry beyond attack range. With range 2 and entries at
                // 1.5 (not edible), 1.8 (edible) and 2.5, the one at 1.8 is returned.
                var enemies = bct.ClosestEasyEnemies;
                for (int i = 0; i < enemies.Count; ++i)
                {
                    // A destroyed entry is skipped and the scan goes on with the next one.
                    try
                    {
                        if (enemies[i] == null)
                        {
                            // Null entries are removed from the cached list itself, which later
                            // readers in the same frame also see.
                            enemies.RemoveAt(i);
                            --i;
                            continue;
                        }
                        IObjectModel model = enemies[i];
                        if ((bct.Position - model.Position).magnitude > attackRange.value)
                        {
                            break;
                        }
                        Attractor attractor = model.GetComponent<Attractor>();
                        if (attractor != null && attractor.CanBeEaten)
                        {
                            return attractor;
                        }
                    }
                    catch (MissingReferenceException) { }
                }
            }
            return null;
        }

        Attractor m_PotentialFood = null;
        public override bool Applicable()
        {
            // The found food is kept for CreateState; a reused undisposed EatState keeps the food
            // it was built with.
            m_PotentialFood = null;
            m_PotentialFood = PotentialFood();
            return m_PotentialFood != null;
        }

        protected override BaseState CreateState()
        {
            return new EatState(m_PotentialFood, bct);
        }
    }


    protected class EatState : BaseState
    {
        internal readonly Attractor food;
        readonly float eatStart;
        const float eatDuration = 3f;

        internal EatState(Attractor food, Creature creature)
            : base("Eat", creature)
        {
            this.food = food;
            this.eatStart = Time.time;
            // Rotation stays blocked for the meal and is released in Eat.
            creature.Control.AuthSetBlockRotation(true);

            creature.Stop();
            creature.AuthEatStart();
        }

        public override bool InBattle()
        {
            return false;
        }

        protected override void DoDispose()
        {
            base.DoDispose();
            bcu.AuthEatStop();
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield break;
        }

        public override IEnumerator Updating()
        {
            // After eatDuration (3 s) the meal completes and the state disposes itself, so the
            // factory builds a new EatState if food is still found on a later tick.
            if (Time.time - eatStart >= eatDuration)
            {
                Eat();
                Dispose();
            }
            yield break;
        }

        void Eat()
        {
            // The event fires first, so FriendlyStateFactory sees the food before it is consumed
            // or removed.
            bcu.OnEatenSomething(food);
            if (food != null && food.Model != null && bcu.Locator.EffectStorage.Has(food.Model.id))
            {
                bcu.CmdAddEffect(food.Model.id);
            }

            bcu.Control.TryEndAttackState();
            bcu.Control.AuthSetBlockRotation(false);

            if (food != null && food.Model != null)
            {
                // Item objects consume themselves through ItemModel.Eat; any other food model is
                // removed outright.
                ItemModel itemModel = food.Model.GetComponent<ItemModel>();

                if (itemModel != null)
                {
                    itemModel.Eat();
                }
                else
                {
                    food.Model.Remove();
                }
            }
        }
    }


    protected class HuntStateFactory : BaseStateFactory
    {
        IObjectModel m_TargetEnemy = null;
        public HuntStateFactory(Creature creature)
            : base(creature)
        {
        }

        protected override BaseState CreateState()
        {
            return new HuntState(bct);
        }

        public override bool Applicable()
        {
            // Stores the closest easy enemy and checks Attackable on that same object; HuntState
            // chooses its own target each tick.
            return bct.attackRange != null && (m_TargetEnemy = bct.ClosestEasyEnemy) != null && m_TargetEnemy.Attackable;
        }
    }


    protected class HuntState : BaseState
    {
        int fov;

        public HuntState(Creature creature)
            : base("Hunt", creature)
        {

        }

        public HuntState(string name, Creature creature)
            : base(name, creature)
        {

        }

        public override bool IsHuntState
        {
            get
            {
                return true;
            }
        }

        public override void Attach()
        {
            base.Attach();
            fov = bcu.Vision.FieldOfView;
            // Same full-circle vision as escape, restored in Detach.
            bcu.Vision.FieldOfView = 360;
        }

        public override IEnumerator Updating()
        {
            bcu.Sound.CmdPlayAmbient(SoundType.Hunt, temporaryEnemyDuration);

            // The first buffered attacker that is still a temporary enemy (not the owner) is
            // preferred when it is alive and attackable. Otherwise the preferred easy enemy is used.
            IObjectModel target = FindNextValidTarget();
            bcu.AuthSetTarget(target, true, bcu.attackRange.value);

            // The silhouette is shown while hunting a Player, except for a creature whose Id is
            // "GhostMutant"; it is hidden otherwise and on Detach.
            if (target is Player && bcu.Id != "GhostMutant")
            {
                SilhouettePostEffect.ShowSilhouette(this.bcu.gameObject);
            }
            else
            {
                SilhouettePostEffect.HideSilhouette(this.bcu.gameObject);
            }

            // With no attackable target after AuthSetTarget, this tick ends here.
            if (!bcu.HasTarget || !bcu.Target.Attackable)
            {
                yield break;
            }

            float targetDistance = Vector3.Distance(bcu.Position, bcu.Target.Position);

            // Three outcomes by distance: attack inside attack range, sprint within 0.8 to 1.1 of
            // sprint range, otherwise path toward the target. With sprint range 10 the sprint band
            // runs from 8 to 11.
            bool InAttackDistance = targetDistance < bcu.attackRange.value;
            bool InAttractiveDistance = targetDistance > bcu.sprintRange.value * 0.8f && targetDistance < bcu.sprintRange.value * 1.1f;
            bool shouldDoSprint = bcu.canSprint && InAttractiveDistance && bcu.ClearToTarget(bcu.sprintRange.value, 30, false);
            // Targets with id "HologramTrap" or "WolfBait" are never sprinted at.
            shouldDoSprint = shouldDoSprint && target.id != "HologramTrap" && target.id != "WolfBait";

            bool isWarmingPlayer = bcu.Target is Actor && (bcu.Target as Actor).Effects.Any((Effect e) => e.Id == bcu.warming);
            // Same layer means the target's height is within 1 unit of the creature's, above or
            // below.
            bool isSameLayer = bcu.Target.Position.y < bcu.transform.position.y + 1.0f && bcu.Target.Position.y > bcu.transform.position.y - 1.0f;

            if (InAttackDistance)
            {
                // Under 0.6 units the clear-line check is skipped. When an attack is not possible
                // now, the creature only turns toward the target.
                bool isClearToTarget = targetDistance < 0.6f || bcu.ClearToTarget(targetDistance, 30, true);
                if (bcu.canAttack && isClearToTarget)
                {
                    bcu.AuthRotateTowardsTarget(false);
                    bcu.AuthAttackTarget();
                }
                else
                {
                    bcu.AuthRotateTowardsTarget(true);
                }
            }
            else if (shouldDoSprint)
            {
                // sprint only if target in current layer
                if (!isWarmingPlayer && isSameLayer)
                {
                    bcu.Control.AuthAttackSprint(bcu.Target.Position);
                    bcu.AuthAttack(bcu.Target.Position, true);
                }
            }
            else if (bcu.CanFind)
            {
                yield return bcu.Finding(bcu.Target);
            }
        }

        public override void Detach()
        {
            base.Detach();
            bcu.Vision.FieldOfView = fov;

            SilhouettePostEffect.HideSilhouette(this.bcu.gameObject);
        }

        public override bool InBattle()
        {
            return true;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield break;
        }

        private IObjectModel FindNextValidTarget()
        {
            IObjectModel possibleTarget = null;
            var buffer = bcu.m_TemporaryEnemiesBuffer;
            // CountWithPredicate is only a presence test; FindFirst then takes the earliest
            // matching entry in buffer order.
            bool haveValidTarget = buffer.CountWithPredicate(ExceptOwner) > 0;
            if (haveValidTarget)
            {
                possibleTarget = buffer.FindFirst(ExceptOwner).Key.AsReference();
                haveValidTarget = possibleTarget != null && possibleTarget.Attackable && !possibleTarget.Dead;
            }

            if (!haveValidTarget)
            {
                possibleTarget = bcu.ClosestEasyEnemy;
            }

            return possibleTarget;
        }

        private bool ExceptOwner(KeyValuePair<NetWeakReference<IObjectModel>, float> enemy)
        {
            if (enemy.Key == null)
            {
                return false;
            }
            // Entries whose reference no longer resolves can throw here. Only a null key is
            // filtered out before this line. An attacker counts only while it is a temporary
            // enemy (hit or seen within the last 10 s), and never for an owned creature.
            return enemy.Key.AsReference().uid != bcu.OwnerUID && bcu.TemporaryEnemiesTargetType(enemy.Key.AsReference()) != TargetType.Neutral;
        }
    }

    protected class RandomEscapeStateFactory : BaseStateFactory
    {
        const string WARMING_EFFECT_ID = "Warming";

        public RandomEscapeStateFactory(Creature creature)
            : base(creature)
        {
        }

        public override bool Applicable()
        {
            // Owned creatures never enter random escape.
            if (bct.Owner != null)
            {
                return false;
            }

            // Triggers: health below the escape threshold, either warming effect, or a torch-hit
            // effect whose matching flag is set.
            if (bct.Health.value < bct.escapeHealth.value)
            {
                return true;
            }

            if (bct.GetEffect(WARMING_EFFECT_ID) != null || bct.GetEffect("WarmingLeave") != null)
            {
                return true;
            }

            if (bct.GetEffect("TorchHit") != null && bct.escapeOnTorchHit)
            {
                return true;
            }

            if (bct.GetEffect("CrystalTorchHit") != null && bct.escapeOnCrystalTorchHit)
            {
                return true;
            }

            return false;
        }

        protected override BaseState CreateState()
        {
            return new RandomEscapeState(bct);
        }
    }

    protected class RandomEscapeState : BaseState
    {
        public RandomEscapeState(Creature creature)
            : base("RandomEscape", creature)
        {
            creature.AuthSetTarget(null);
            // The wounded animation starts on entry and stops in DoDispose.
            creature.AuthWoundedStart();
        }

        protected override void DoDispose()
        {
            base.DoDispose();
            bcu.AuthWoundedStop();
        }

        public override bool InBattle()
        {
            return true;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield break;
        }

        public override IEnumerator Updating()
        {
            if (!bcu.HasPath)
            {
                // Runs to a random point within escapeRange of itself each time the last path
                // ends.
                yield return bcu.Finding(Vector3Extension.Random(bcu.Position, bcu.escapeRange), 0);
            }
        }
    }

    protected class GoToSpecificPointStateFactory : BaseStateFactory
    {
        public GoToSpecificPointStateFactory(Creature creature)
            : base(creature)
        {
        }

        protected override BaseState CreateState()
        {
            return new GoToSpecificPointState(bct);
        }

        public override bool Applicable()
        {
            // Nothing in this class clears the flag once AuthSetSpecificDestination sets it, so
            // from then on this factory takes priority over the follow-at-5, patrol and idle
            // factories.
            return bct.m_HasSpecificDestinationPoint;
        }
    }

    protected class GoToSpecificPointState : BaseState
    {
        public GoToSpecificPointState(Creature creature) : base("GoToSpecificPoint", creature)
        {
            creature.AuthSetTarget(0);
            creature.Stop();
        }

        public override IEnumerator Updating()
        {
            if (bcu.HasPath)
            {
                yield break;
            }
            if (bcu.m_HasSpecificDestinationPoint)
            {
                // Requests the same destination again whenever the path has ended.
                yield return bcu.Finding(bcu.m_SpecificDestinationPoint, 0);
            }
        }

        public override bool InBattle()
        {
            return false;
        }

        public override IEnumerator ReturnCall(Vector3 target)
        {
            yield return bcu.Finding(target, 0);
        }
    }
    #endregion

    protected override void Awake()
    {
        base.Awake();

        m_Actions = new Dictionary<CreatureAction, Action>()
        {
            { CreatureAction.EatStart, AuthEatStart },
            { CreatureAction.EatStop, AuthEatStop },
            { CreatureAction.GrowlStart, AuthGrowlStart },
            { CreatureAction.GrowlStop, AuthGrowlStop },
            { CreatureAction.WoundedStart, AuthWoundedStart },
            { CreatureAction.WoundedStop, AuthWoundedStop}
        };

        // Returns the first Friend in the visible list through a PeriodicCache built with 2;
        // because the owner is listed first, a living owner is chosen.
        m_ClosestFriendCache = new PeriodicCache<IObjectModel>(() =>
        {
            foreach (var target in VisibleTargets)
            {
                if (MyTargetType(target) == TargetType.Friend)
                {
                    return target;
                }
            }
            return null;
        }, 2f);

        // Falls back to the creature's own position when no friend is known, which makes every
        // follow factory not applicable.
        m_FriendFollowPosition = new PeriodicCache<Vector3>(() =>
        {
            var friend = ClosestFriend;
            if (friend == null)
            {
                return Position;
            }
            return friend.Position;
        }, 0.7f);

        // Factories are built last, after both caches exist; FriendlyStateFactory subscribes to
        // OnEatenSomething in its constructor.
        StateFactories = GenerateStateFactories();
    }

    private PeriodicCache<Vector3> m_FriendFollowPosition;

    private Vector3 FriendFollowPosition()
    {
        return m_FriendFollowPosition.GetValue();
    }

    protected const float CREATURE_DETECTION_COEFFICIENT = 3.9f;

    private void SatietyChanged(Stat satiety)
    {
        // Satiety changes reach the owner's creature manager only from the authority and only
        // while an owner exists.
        if (HasAuthority)
        {
            if (Owner == null)
            {
                return;
            }

            Owner.Creatures.SendCommand<SetDataSatietyCmd>(new SetDataSatietyCmd
            {
                Satiety = satiety.value
            });
        }
    }

    public event Action<bool> CanBeDomesticatedChanged = a => { };

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        RestartUpdate();

        Identity.RegisterCommandHandler<SetCreatureOwnerUidCmd>(SetCreatureOwnerUidCmdHandler);
        Identity.RegisterCommandHandler<SetFollowerToCreatureCmd>(AuthSetFollower);
        Identity.RegisterCommandHandler<CreatureSetDestinationPointCmd>(cmd => AuthSetSpecificDestination(cmd.DestinationPoint));
        Identity.RegisterRPCHandler<SetCanBeDomisticatedRpc>(OnCanDomisticated);

        if (hasAuthority)
        {
            LocalClient.SetTemporaryOwner(LocalClient.MyId, this.UID);
        }
        // When owned with a follower at initialisation, the owner's creature manager is given the
        // follower UID.
        if (HasOwner && HasFollower && Owner != null)
        {
            Owner.Creatures.AuthSetFollowerForCurrentCreature(Data.FollowerUID);
        }

        // Subscribes to satiety only when an owner exists now; ownership gained later subscribes
        // in SetCreatureOwnerUidCmdHandler.
        if (Satiety != null)
        {
            if (Owner == null)
            {
                return;
            }
            Satiety.OnChange += SatietyChanged;
        }
    }

    private void OnCanDomisticated(SetCanBeDomisticatedRpc rpc)
    {
        CanBeDomesticatedChanged(rpc.CanBeDomisticated);
    }

    public void CmdSetOwner(KeyValueStorage.UID owner)
    {
        this.SendCommand<SetCreatureOwnerUidCmd>(new SetCreatureOwnerUidCmd { OwnerUID = owner });
    }

    protected override void ReceiveGetHitCmd(ObjModelGetHitCmd cmd)
    {
        if (invincible)
        {
            // Damage is zeroed before the base handler, but the attacker is still added as a
            // temporary enemy afterwards.
            cmd.Damage = 0f;
        }

        base.ReceiveGetHitCmd(cmd);
        AddTemporaryEnemy(cmd.Attacker);
    }

    private void SetCreatureOwnerUidCmdHandler(SetCreatureOwnerUidCmd cmd)
    {
        // Taming adds Starvation, fills satiety to 100, plays the taming sound and subscribes.
        // Untaming finishes the Starvation effect added at taming, unsubscribes and detaches any
        // follower.
        if (cmd.OwnerUID.IsValid)
        {
            this.AuthAddEffect("Starvation");
            this.Satiety.value = 100f;
            this.Sound.CmdPlay(SoundType.Taming, temporaryEnemyDuration);
            Satiety.OnChange += SatietyChanged;
        }
        else
        {
            Effect effect = (from e in Effects
                                where e.Id == "Starvation"
                                select e).First<Effect>();
            effect.Finish(true);
            Satiety.OnChange -= SatietyChanged;
            if (Follower != null)
            {
                Follower.SendCommand<SetFollowerTargetCmd>(new SetFollowerTargetCmd
                {
                    TargetUID = KeyValueStorage.UID.Invalid
                });
                Data.FollowerUID = KeyValueStorage.UID.Invalid;
            }
        }
        // The owner UID is written after both branches, so the cleanup above still runs under the
        // old owner.
        Data.OwnerUID = cmd.OwnerUID;
        SetDirty(null);
    }

    protected override void HealtChanged(Stat health)
    {
        // CritState is added when health falls under 25% of max; the Effects check prevents a
        // second copy.
        if (this.healthPercent < 0.25f && !Effects.Any((Effect e) => e.Id == this.critStateEffectId))
        {
            this.CmdAddEffect("CritState");
        }
        base.HealtChanged(health);
    }

    protected void HealthRegen()
    {
        if (this.Health != null && this.HealthMax != null && this.Health.value < this.HealthMax.value)
        {
            // Each call restores 2% of max health, e.g. +4 for max 200, and stamps the time that
            // CanRegen measures from.
            this.Health.value += this.HealthMax.value / 50f;
            this.m_LastRegenTime = base.StartTimeout();
        }
    }

    protected float m_LastRegenTime;
    protected float lastIgnoreTime;

    protected override void HandleDeadChangeEvent(ObjModelDeadChange rpc)
    {
        base.HandleDeadChangeEvent(rpc);
        // Only the transition to dead starts the ragdoll-then-disappear sequence.
        if (rpc.Dead)
        {
            StartCoroutine(Dying());
        }
    }

    protected override void HandleDeadState(bool dead)
    {
        base.HandleDeadState(dead);
        if (dead)
        {
            // On death the object and every child collider on layer 14 move to layer 16; children
            // on other layers keep theirs.
            gameObject.layer = 16;
            var cols = GetComponentsInChildren<Collider>();
            if (cols != null)
            {
                foreach (var col in cols)
                {
                    if (col.gameObject.layer == 14)
                    {
                        col.gameObject.layer = 16;
                    }
                }
            }
        }
    }

    protected override void AuthDie()
    {
        List<Item> list = new List<Item>();
        // Each drop is rolled against the creature's effects and the last attacking player; every
        // success adds one item.
        foreach (ItemDrop drop in this.drops)
        {
            if (drop.RollDrop(this.Effects, Locator.ObjectCreator.Get<Player>(this.Data.LastAttacker)))
            {
                list.Add(new Item(drop.id, 1));
            }
        }
        base.StartCoroutine(base.DroppingAfterDeath(list, this.DropPosition));
        // Clearing the state runs Detach and Dispose on the current state before death completes.
        this.state = null;
        Locator.ObjectCreator.QuestSystem.NotifyEvent(new QuestEvent.Kill(this.id));
        // The respawner of the tile that the creature was born on queues it to come back.
        foreach (Respawner respawner in FindObjectsOfType<Respawner>())
        {
            if (respawner.Data.RegistredCreatures.Contains(this.uid))
            {
                respawner.AuthQueueForRespawn(this.id, this.uid);
            }
        }
        Player owner = this.Owner;
        if (owner != null)
        {
            // The owner loses its tamed creature before the base death handling runs.
            owner.Creatures.CmdUntameCurrent();
        }
        base.AuthDie();
    }

    protected IEnumerator Dying()
    {
        // Ragdoll for ragdollTime (5 s), then fade over disappearTime (2 s).
        yield return new WaitForSeconds(ragdollTime);
        yield return Disappearing(disappearTime);
    }

    public bool InBattle()
    {
        return state == null ? false : state.InBattle();
    }

    private Coroutine updateCoroutine;

    private void RestartUpdate()
    {
        // Unity can't start a coroutine on an inactive object, so the restart is skipped; OnEnable
        // restarts the loop for the authority.
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        // The path is cleared on every restart, so a new state does not inherit the previous
        // route.
        ResetPath();
        if (updateCoroutine != null)
        {
            StopCoroutine(updateCoroutine);
        }
        updateCoroutine = StartCoroutine(Updating());
    }

    public override void OnAuthority(bool hasAuthority)
    {
        base.OnAuthority(hasAuthority);
        if (!hasAuthority)
        {
            // Losing authority stops the loop; the new authority drives the creature instead.
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }
            return;
        }

        // Gaining authority starts from an empty attacker buffer; entries held before are not
        // kept.
        m_TemporaryEnemiesBuffer = new CircleBuffer<KeyValuePair<NetWeakReference<IObjectModel>, float>>(20);
        RestartUpdate();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (HasAuthority)
        {
            RestartUpdate();
        }
    }

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);

        if (Dead)
        {
            if (HasAuthority)
            {
                // A creature already dead when initialised is removed a frame later by the
                // authority; other peers only hide its renderers.
                StartCoroutine(DelayedRemove());
                return;
            }

            SetRenderersEnable(false);
        }
    }

    private IEnumerator DelayedRemove()
    {
        yield return null;
        Remove();
    }

    private BaseState GetActualState()
    {
        // Scans factories in priority order; null comes back only when none applies, which the
        // default list prevents because Idle always applies.
        for (int i = 0; i < StateFactories.Length; ++i)
        {
            if (StateFactories[i].Applicable())
            {
                return StateFactories[i].GetState();
            }
        }
        return null;
    }

    protected virtual IEnumerator Updating()
    {
        // The first pass waits one frame.
        yield return null;

        while (enabled)
        {
            if (!Dead)
            {
                if (HasAuthority)
                {
                    // The setter may restart this very coroutine on a real change; an unchanged
                    // state keeps the loop going. The state's step runs to completion before the
                    // 0.1 s wait.
                    state = GetActualState();
                    if (state != null)
                    {
                        yield return state.Updating();
                    }
                }
            }

            yield return waitUpdate;
        }
    }

    static readonly List<UnityEngine.Renderer> m_RenderersCache = new List<UnityEngine.Renderer>();
    bool m_HeadFound = false;
    Vector3 m_Head;
    protected override Vector3 Head
    {
        get
        {
            if (!m_HeadFound)
            {
                // Head height is worked out once: the union of all child renderer bounds gives
                // height h and the head point sits h plus 0.2 straight up, so 1.5 gives 1.7; with
                // no renderers it is one unit up. The static list is shared by all creatures.
                GetComponentsInChildren(m_RenderersCache);
                if (m_RenderersCache.Count > 0)
                {
                    Bounds bounds = m_RenderersCache[0].bounds;
                    for (int i = 1; i < m_RenderersCache.Count; ++i)
                    {
                        bounds.Encapsulate(m_RenderersCache[i].bounds);
                    }
                    m_Head = Vector3.up * (bounds.size.y + 0.2f);
                }
                else
                {
                    m_Head = Vector3.up;
                }

                m_HeadFound = true;
            }

            return m_Head;
        }
    }

    public void AuthSetFollower(SetFollowerToCreatureCmd cmd)
    {
        // Applied from SetFollowerToCreatureCmd; only the UID changes, and Follower keeps any
        // object it already cached.
        Data.FollowerUID = cmd.FolloweUID;
        SetDirty("Data changed");
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();

        foreach (var target in VisibleTargets)
        {
            // Blue friend, green easy, red hard, gray neutral; other values such as Ally keep the
            // previous color.
            switch (MyTargetType(target))
            {
                case TargetType.Friend:
                    Gizmos.color = Color.blue;
                    break;
                case TargetType.EasyEnemy:
                    Gizmos.color = Color.green;
                    break;
                case TargetType.HardEnemy:
                    Gizmos.color = Color.red;
                    break;
                case TargetType.Neutral:
                    Gizmos.color = Color.gray;
                    break;
            }
            Gizmos.DrawLine(transform.position, target.Position);
        }
    }

    public IEnumerator ReturnCall(Vector3 target)
    {
        // Delegates to the current state; Patrol, Idle, Friendly and GoToSpecificPoint path to the
        // point, the others ignore it.
        return state.ReturnCall(target);
    }

    public CreatureControl Control
    {
        get
        {
            return (CreatureControl)base.Control;
        }
    }

    private enum CreatureAction : byte
    {
        EatStart,
        EatStop,
        GrowlStart,
        GrowlStop,
        WoundedStart,
        WoundedStop
    }

    private Dictionary<CreatureAction, Action> m_Actions;

    //Public hook to allow attack from instance (for example jumping)
    public virtual void AuthAttack(Vector3 targetPosition, bool isSprint)
    {
        // Logs an error and returns when called without authority.
        if (!HasAuthority)
        {
            Debug.LogError("Trying to call method without authority");
            return;
        }

        // Squared distance is compared with the squared range, so range 3 allows distances under 3
        // (9 squared). Sprints go through at any distance.
        float distance = (targetPosition - Position).sqrMagnitude;
        if (isSprint)
        {
            Control.AuthAttackSprint(targetPosition);
        }
        else
        {
            if (distance < attackRange.value * attackRange.value)
            {
                Control.AuthAttack();
            }
        }
    }

    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo + "Owner: " + Owner + "\nTarget: " + Target;
        }
    }

    //Device function to perform attack if target is within range
    virtual protected void AuthAttackTarget()
    {
        // Stops movement, triggers the control attack, then runs the overridable AuthAttack hook
        // with the target position.
        Stop();
        Control.AuthAttack();
        AuthAttack(Target.Position, false);
    }

    protected void AuthEatStart()
    {
        Stop();
        Control.AuthEatStart();
    }

    protected void AuthEatStop()
    {
        Stop();
        Control.AuthEatStop();
    }

    protected void AuthGrowlStart()
    {
        Control.GrowlStart();
    }

    protected void AuthGrowlStop()
    {
        Control.GrowlStop();
    }

    protected void AuthWoundedStart()
    {
        Control.WoundedStart();
    }
    protected void AuthWoundedStop()
    {
        Control.WoundedStop();
    }

    float m_LastTempEnemiesTargetUpdateTime = 0;

    HashSet<IObjectModel> m_CachedTempTargeType = new HashSet<IObjectModel>();


    TargetType TemporaryEnemiesTargetType(IObjectModel target)
    {
        // The set is rebuilt once per Time.time, and on every call while it is empty.
        if (m_LastTempEnemiesTargetUpdateTime != Time.time || m_CachedTempTargeType.Count == 0)
        {
            m_LastTempEnemiesTargetUpdateTime = Time.time;
            m_CachedTempTargeType.Clear();
            foreach (var item in TemporaryEnemies)
            {
                m_CachedModel = item.AsReference();
                if (m_CachedModel != null)
                    m_CachedTempTargeType.Add(m_CachedModel);
            }
        }

        if (m_CachedTempTargeType.Contains(target))
        {
            // Temporary enemies never count for an owned creature.
            if (OwnerUID.IsValid)
            {
                return TargetType.Neutral;
            }

            if (!attacksTemporaryEnemies)
            {
                return TargetType.HardEnemy;
            }

            return TargetType.EasyEnemy;
        }

        return TargetType.Neutral;
    }

    public bool CanBeDomesticated
    {
        get { return Data.CanBeDomisticated; }
        set
        {
            // Only the authority writes: the flag goes into Data, is marked dirty and is sent as a
            // reliable sequenced RPC so that receivers raise CanBeDomesticatedChanged.
            if (!HasAuthority)
            {
                return;
            }

            Data.CanBeDomisticated = value;
            SetDirty("Creature change state for friendly");
            SendRpc(new SetCanBeDomisticatedRpc { CanBeDomisticated = Data.CanBeDomisticated }, true, Channel.ReliableSequenced);
        }
    }

    private void OnDestroy()
    {
        // Removes any silhouette left from a hunt.
        SilhouettePostEffect.HideSilhouette(this.gameObject);
    }

    public void AuthSetSpecificDestination(Vector3 destination)
    {
        if (!HasAuthority)
        {
            return;
        }
        // Ignored without authority; once set, the go-to-point factory becomes applicable.
        m_HasSpecificDestinationPoint = true;
        m_SpecificDestinationPoint = destination;
    }

    bool m_HasSpecificDestinationPoint = false;
    Vector3 m_SpecificDestinationPoint;

    bool m_DetectionInit = false;
    AIDetection m_Vision;
    AIDetection m_Smell;
    AIDetection m_Touch;

    public AIDetection Vision
    {
        get
        {
            InitDetection();
            return m_Vision;
        }
    }

    private void InitDetection()
    {
        // Runs once, on first read of any of the three detection accessors.
        if (m_DetectionInit)
        {
            return;
        }
        m_DetectionInit = true;

        AIDetection[] detections = GetComponentsInChildren<AIDetection>();
        // With no detections, all three stay null.
        if (detections.Length == 0)
        {
            Debug.LogWarning("Creature: " + id + " got no detections!");
            return;
        }

        // A single detection serves as vision. With several, the one whose GameObject is named
        // "Detection" is vision and smell and touch are picked by type; if none has that name the
        // first is used and smell and touch stay null.
        if (detections.Length == 1)
        {
            m_Vision = detections[0];
        }
        else
        {
            m_Vision = detections.FirstOrDefault(d => d.gameObject.name == "Detection");
            if (m_Vision == null)
            {
                m_Vision = detections[0];
                Debug.LogWarning("Creature: " + id + " got several detections, but no customary vision detection!");
                return;
            }
            m_Smell = detections.FirstOrDefault(d => d.Type == AIDetectionType.Smell);
            m_Touch = detections.FirstOrDefault(d => d.Type == AIDetectionType.Touch);
        }
    }

    protected AIDetection Smell
    {
        get
        {
            InitDetection();
            return m_Smell;
        }
    }

    protected AIDetection Touch
    {
        get
        {
            InitDetection();
            return m_Touch;
        }
    }
}

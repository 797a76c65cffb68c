/*
 * A central quest facade combining several quest storages, one tracker and one item storage, all
 * registered through IQuestSystemConfig. Read-only storages serve queries and raise events;
 * writable storages also receive events and forced state changes. Storage and tracker events are
 * re-raised as this class's own events. On the authority, a quest completion is turned into a
 * CompleteQuest event and fed back to the writable storages. Item calls go straight to the item
 * storage, which must be registered before they are used.
 */
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using NetObjects;
using UnityEngine;

public class QuestSystem : NetBehaviourWithoutData, IQuestSystemConfig
{
    public delegate void QuestItemUpdateDelegate(string questItem, bool received);

    public delegate void QuestStateChangeDelegate(
        string questId, CompletionState newState, UID sender);

    public delegate void QuestStepCompleteDelegate(string questId, string stepId);

    public delegate void TrackQuestDelegate(string questId);

    private readonly List<IQuestStorageReadOnly> m_QuestStoragesReadOnly
        = new List<IQuestStorageReadOnly>();

    /// <summary>
    /// Writable storages are registered in both lists: here for commands and in the read-only list
    /// for queries and events.
    /// </summary>
    private readonly List<IQuestStorage> m_QuestStorages
        = new List<IQuestStorage>();

    private QuestTracker m_QuestTracker;

    private QuestItemStorage m_ItemStorage;

    /// <summary>
    /// Set by the first instance to run Awake; later instances log an error and leave it unchanged.
    /// </summary>
    private static QuestSystem s_Instance;

    private void AddQuestStorage(IQuestStorageReadOnly storage)
    {
        m_QuestStoragesReadOnly.Add(storage);

        storage.OnQuestStepComplete += (x, y) => OnQuestStepComplete?.Invoke(x, y);
        storage.OnQuestStateChange += OnQuestStateChanged;
    }

    /// <summary>
    /// Concatenates the quests of every storage in registration order.
    /// </summary>
    public IEnumerable<Quest> Quests
    { get { return m_QuestStoragesReadOnly.SelectMany(x => x.Quests); } }

    public IEnumerable<Quest> ActiveQuests
    { get { return m_QuestStoragesReadOnly.SelectMany(x => x.ActiveQuests); } }

    public IEnumerable<Quest> CompletedQuests
    { get { return m_QuestStoragesReadOnly.SelectMany(x => x.CompletedQuests); } }

    public IEnumerable<Item> QuestItems
    { get { return m_ItemStorage.QuestItems; } }

    /// <summary>
    /// Daily-survivor and tutorial quests are skipped. A side quest adds 2.5, an IRIS816Flight
    /// quest adds 15, and any other adds 10; the side-quest test runs first. Example: three main,
    /// one flight and two side quests give 30 + 15 + 5 = 50. The result is clamped to 0–100.
    /// </summary>
    public float QuestProgress
    {
        get
        {
            float progress = 0f;

            foreach (Quest quest in CompletedQuests)
            {
                if (!quest.ID.Contains("S14DailySurvivor") && !quest.ID.Contains("Tutorial"))
                {
                    if (quest.IsSideQuest)
                        progress += 2.5f;
                    else if (quest.ID.Contains("IRIS816Flight"))
                    {
                        progress += 15f;
                    }
                    else
                        progress += 10f;
                }
            }

            if (progress < 0f)
                progress = 0f;
            else if (progress > 100f)
                progress = 100f;

            return progress;
        }
    }

    /// <summary>
    /// Both tracker properties read from the tracker registered through SetQuestTracker.
    /// </summary>
    public string TrackedQuestID
    { get { return m_QuestTracker.TrackedQuestID; } }

    public Quest TrackedQuest
    { get { return m_QuestTracker.TrackedQuest; } }

    void IQuestSystemConfig.AddQuestStorage(IQuestStorage storage)
    {
        AddQuestStorage(storage);
        m_QuestStorages.Add(storage);
    }

    void IQuestSystemConfig.AddQuestStorageReadOnly(IQuestStorageReadOnly storage)
    { AddQuestStorage(storage); }

    /// <summary>
    /// Only the first tracker is accepted; later calls log an error and are ignored.
    /// </summary>
    void IQuestSystemConfig.SetQuestTracker(QuestTracker tracker)
    {
        if (m_QuestTracker != null)
        {
            Debug.LogError("Already got quest tracker!");
            return;
        }

        m_QuestTracker = tracker;
        m_QuestTracker.OnTrackQuest += x => OnTrackQuest?.Invoke(x);
    }

    /// <summary>
    /// Only the first item storage is accepted, just like the tracker.
    /// </summary>
    void IQuestSystemConfig.SetQuestItemStorage(QuestItemStorage itemStorage)
    {
        if (m_ItemStorage != null)
        {
            Debug.LogError("Already got item storage!");
            return;
        }

        m_ItemStorage = itemStorage;

        m_ItemStorage.OnQuestItemUpdate += OnQuestItemAddedInStorage;
    }

    /// <summary>
    /// The authority turns a completion into a CompleteQuest event for all writable storages,
    /// carrying the original sender; every instance then re-raises the change.
    /// </summary>
    protected virtual void OnQuestStateChanged(
        string questId, CompletionState newState, UID sender)
    {
        if (HasAuthority)
        {
            if (newState == CompletionState.Completed)
            {
                NotifyEvent(new QuestEvent.CompleteQuest(questId), sender);
            }
        }

        OnQuestStateChange?.Invoke(questId, newState, sender);
    }

    /// <summary>
    /// All four events start with an empty handler, so they can be invoked without a null check.
    /// </summary>
    public event QuestItemUpdateDelegate OnQuestItemUpdate = delegate { };

    public event QuestStepCompleteDelegate OnQuestStepComplete = delegate { };

    public event QuestStateChangeDelegate OnQuestStateChange = delegate { };

    public event TrackQuestDelegate OnTrackQuest = delegate { };

    private void OnQuestItemAddedInStorage(string id, bool recieved)
    {
        OnQuestItemUpdate(id, recieved);
    }

    protected virtual void Awake()
    {
        if (s_Instance != null)
        {
            Debug.LogError("Instance of QuestSystem already exists!");
            return;
        }

        s_Instance = this;
    }

    /// <summary>
    /// Returns the quest from the first storage, in registration order, that knows the id.
    /// </summary>
    public Quest GetQuestById(string id)
    {
        foreach (IQuestStorageReadOnly storage in m_QuestStoragesReadOnly)
        {
            Quest quest = storage.GetQuestById(id);
            if (quest != null)
                return quest;
        }

        return null;
    }

    /// <summary>
    /// An unknown id logs an error and returns false, which callers cannot tell apart from an
    /// incomplete quest.
    /// </summary>
    public bool IsQuestCompleted(string id)
    {
        IQuestStorageReadOnly storage = m_QuestStoragesReadOnly.FirstOrDefault(x => x.HasQuest(id));
        if (storage == null)
        {
            Debug.LogErrorFormat("Quest ID '{0}' is invalid.", id);
            return false;
        }

        return storage.IsQuestCompleted(id);
    }

    public bool IsTaskCompleted(string questId, string taskId)
    {
        IQuestStorageReadOnly storage = m_QuestStoragesReadOnly.FirstOrDefault(x => x.HasQuest(questId));
        if (storage == null)
        {
            Debug.LogErrorFormat("Quest ID '{0}' is invalid.", questId);
            return false;
        }

        return storage.IsTaskCompleted(questId, taskId);
    }

    public void NotifyEvent(QuestEvent evt)
    {
        NotifyEvent(evt, UID.Invalid);
    }

    /// <summary>
    /// Broadcast to every writable storage; the overload without a sender passes UID.Invalid.
    /// </summary>
    public void NotifyEvent(QuestEvent evt, UID sender)
    {
        foreach (IQuestStorage storage in m_QuestStorages)
        {
            storage.NotifyEvent(evt, sender);
        }
    }

    public void ForceChangeQuestState(string questID, CompletionState state)
    {
        ForceChangeQuestState(questID, state, UID.Invalid);
    }

    public void ForceChangeQuestState(string questID, CompletionState state, UID sender)
    {
        foreach (IQuestStorage storage in m_QuestStorages)
        {
            storage.ForceChangeQuestState(questID, state, sender);
        }
    }

    public void ForceCompleteQuest(string questID, UID sender)
    {
        foreach (IQuestStorage storage in m_QuestStorages)
        {
            storage.ForceCompleteQuest(questID, sender);
        }
    }

    /// <summary>
    /// Wraps the legacy arguments into a QuestEvent; init and outside are not forwarded.
    /// </summary>
    [System.Obsolete("Use NotifyEvent(QuestEvent) instead")]
    public void NotifyEvent(TaskDependency.DependencyType type, string value,
                            bool init = false, bool outside = false)
    {
        foreach (IQuestStorage storage in m_QuestStorages)
        {
            storage.NotifyEvent(QuestEvent.Legacy(type, value), UID.Invalid);
        }
    }

    public void AddQuestItem(Item item)
    {
        m_ItemStorage.AddQuestItem(item);
    }

    public bool CheckQuestItem(string id)
    {
        return m_ItemStorage.CheckQuestItem(id);
    }

    public void RemoveQuestItem(string itemId)
    {
        // Removes the item only if the storage currently holds it.
        if (m_ItemStorage.CheckQuestItem(itemId))
            m_ItemStorage.RemoveQuestItem(itemId);
    }

    /// <summary>
    /// Returns true only when the item was present and has been removed.
    /// </summary>
    public bool ConsumeQuestItem(string itemId)
    {
        if (CheckQuestItem(itemId))
        {
            RemoveQuestItem(itemId);
            return true;
        }

        return false;
    }

    public void Track(string questId)
    {
        m_QuestTracker.Track(questId);
    }

    [System.Obsolete("Use ObjectLocator instead")]
    public static QuestSystem GetInstance()
    {
        return s_Instance;
    }
}

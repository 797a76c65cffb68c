/*
 * A networked tracker that holds the id of the tracked quest, saved with a first-load flag. On the
 * authority it follows quest state changes: a newly active quest is tracked when nothing is, and
 * completing the tracked quest moves tracking to the best other active quest. Track checks the id,
 * stores it, marks the data dirty and raises OnTrackQuest. Clients request changes with
 * TrackQuestCmd.
 */
using System;
using System.Linq;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;


public class QuestTrackerData : NetData
{
    public string TrackedQuestID;

    public bool FirstLoad;

    public override NetDataType DataType
    { get { return NetDataType.QuestTracker; } }

    /// <summary>
    /// Reads fields in the same order Serialize writes them, string then bool; the two must stay in
    /// step.
    /// </summary>
    public override void Deserialize(Transport.NetworkReader reader, FormatVersion formatVersion)
    {
        TrackedQuestID = reader.ReadString();
        FirstLoad = reader.ReadBoolean();
    }

    public override void Serialize(Transport.NetworkWriter writer)
    {
        writer.Write(TrackedQuestID);
        writer.Write(FirstLoad);
    }
}

public class QuestTracker : NetBehaviour<QuestTrackerData>
{
    public string TrackedQuestID
    {
        get
        {
            // A null or empty stored id both mean that no quest is tracked.
            if (string.IsNullOrEmpty(Data.TrackedQuestID))
                return null;

            return Data.TrackedQuestID;
        }
    }

    public Quest TrackedQuest
    {
        get
        {
            if (TrackedQuestID == null)
                return null;

            return Locator.QuestSystem.GetQuestById(TrackedQuestID);
        }
    }

    /// <summary>
    /// Null is valid and clears tracking; any other id must name an existing quest that is
    /// currently Active.
    /// </summary>
    private bool IsQuestIDValid(string questId)
    {
        if (questId != null)
        {
            var quest = Locator.QuestSystem.GetQuestById(questId);
            if (quest == null)
            {
                Debug.LogErrorFormat("Quest id '{0}' is invalid. No such quest.", questId);
                return false;
            }

            if (quest.QuestState != CompletionState.Active)
            {
                Debug.LogErrorFormat("Quest {0} should be active in order to track it.", questId);
                return false;
            }
        }
        return true;
    }

    private void TrackFirstActiveQuest(string ignore = null)
    {
        // false sorts before true, so main quests come before side quests, then the lowest
        // Priority wins; with no candidate, Track(null) clears tracking.
        var quest = Locator.QuestSystem.ActiveQuests
            .Where(x => string.IsNullOrEmpty(ignore) || x.ID != ignore)
            .OrderBy(x => x.IsSideQuest)
            .ThenBy(x => x.Priority)
            .FirstOrDefault();
        Track(quest?.ID);
    }

    public void OnQuestStateChange(string questId, CompletionState state, UID a)
    {
        if (state == CompletionState.Active)
        {
            // simple rule: once a quest is started, and no tracked quest - track it
            if (TrackedQuestID == null)
                Track(questId);
        }
        else if (state == CompletionState.Completed)
        {
            // second rule: if tracked quest was completed - track first active one
            if (questId == TrackedQuestID)
                TrackFirstActiveQuest(questId);
        }
    }

    public event Action<string> OnTrackQuest = delegate { };

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Identity.RegisterCommandHandler<TrackQuestCmd>(cmd =>
        {
            Track(cmd.QuestID);
        });

        if (hasAuthority)
        {
            Locator.QuestSystem.OnQuestStateChange += OnQuestStateChange;

            ((IQuestSystemConfig)Locator.QuestSystem).SetQuestTracker(this);
        }

        ((IQuestSystemConfig)GetComponent<QuestSystem>()).SetQuestTracker(this);

        // The first load picks the best active quest and clears the flag; later loads drop a saved
        // id that is no longer valid.
        if (hasAuthority)
        {
            if (Data.FirstLoad)
            {
                TrackFirstActiveQuest();
                Data.FirstLoad = false;
                SetDirty();
            }
            else if (!IsQuestIDValid(TrackedQuestID))
            {
                Track(null);
            }
        }
    }

    public void Track(string questId)
    {
        // Invalid ids become null, so stored data and listeners only ever see an active quest id
        // or null.
        if (!IsQuestIDValid(questId))
        {
            questId = null;
        }

        Data.TrackedQuestID = questId;
        SetDirty();

        OnTrackQuest(questId);
    }
}

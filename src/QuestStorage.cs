/*
 * Holds every quest of a networked object and routes quest changes through the holder of
 * authority. The public calls only send commands. The command handlers apply each change where
 * HasAuthority holds, mark the data dirty and broadcast RPCs, whose handlers raise
 * OnQuestStepComplete and OnQuestStateChange. QuestStorageData is the synchronized state: a
 * dictionary of quests keyed by ID. Quests come from the XML returned by GetXML, both when initial
 * data is created and when an authority starts with data that lacks some of them.
 */
using KeyValueStorage;
using NetObjects;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Transport;
using UnityEngine;

public class QuestStorageData : NetData
{
    public Dictionary<string, Quest> QuestByID;

    public override NetDataType DataType { get { return NetDataType.QuestStorage;} }

    /// <summary>
    /// Only the quests are written, as a count followed by each one. Deserialize rebuilds the keys
    /// from each quest's ID, so a duplicate ID in the stream makes Dictionary.Add throw.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(QuestByID.Count);

        foreach (Quest quest in QuestByID.Values)
            quest.Serialize(writer);
    }
    
    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        int count = reader.ReadInt32();
        
        QuestByID = new Dictionary<string, Quest>();

        for(int i = 0; i < count; ++i)
        {
            Quest quest = new Quest(reader);
            QuestByID.Add(quest.ID,quest);
        }
    }
}

public abstract class QuestStorage : NetBehaviour<QuestStorageData>, IQuestStorage, IQuestStorageReadOnly
{
    /// <summary>
    /// Every quest whose state is not Completed, the only quests that receive events.
    /// </summary>
    private IEnumerable<Quest> RelevantQuests
    {
        get { return Quests.Where(x => x.QuestState != CompletionState.Completed); }
    }
    
    public IEnumerable<Quest> Quests        { get { return Data.QuestByID.Values;                                  } }
    public IEnumerable<Quest> ActiveQuests  { get { return Quests.Where(x => x.QuestState == CompletionState.Active);    } }
    public IEnumerable<Quest> CompletedQuests { get { return Quests.Where(x => x.QuestState == CompletionState.Completed); } }

    /// <summary>
    /// Both events start with an empty handler so they can be raised without a null check.
    /// </summary>
    public event System.Action<string, string> OnQuestStepComplete        = (_, __) => { };
    public event System.Action<string, CompletionState, UID> OnQuestStateChange   = (_, __, ___) => { };


    protected abstract XmlDocument GetXML();
    
    public void NotifyEvent(QuestEvent evt, UID sender)
    {
        SendCommand(new NotifyEventCmd() { Event = evt, Sender = sender });
    }

    /// <summary>
    /// Events without a known sender are sent with UID.Invalid.
    /// </summary>
    public void NotifyEvent(QuestEvent evt)
    {
        NotifyEvent(evt, UID.Invalid);
    }

    public void NotifyEvent(TaskDependency.DependencyType type, string value)
    {
        NotifyEvent(QuestEvent.Legacy(type, value));
    }

    private void NotifyEventCmdHandler(NotifyEventCmd cmd)
    {
        if (!HasAuthority)
            return;

        // One list is reused for all quests and cleared before each one, so it holds only the
        // current quest's newly completed step IDs, outer steps first.
        List<string> stepsComplete = new List<string>(20);

        foreach (Quest quest in RelevantQuests)
        {
            stepsComplete.Clear();
            bool stateChange = quest.NotifyEvent(cmd.Event, stepsComplete);

            // A quest is marked dirty and reported only when one of its steps completed. A
            // state-change RPC is sent only in that case and carries the command's sender. This
            // path raises no local event; it only sends RPCs.
            if (stepsComplete.Count > 0)
            {
                SetDirty("Some quest step has completed");

                foreach (string stepID in stepsComplete)
                {
                    SendRpc(new QuestStepCompleteRpc()
                    {
                        QuestID = quest.ID,
                        StepID = stepID
                    });
                }

                if (stateChange)
                {
                    SendRpc(new QuestStateChangeRpc()
                    {
                        QuestID = quest.ID,
                        State = quest.QuestState,
                        Sender = cmd.Sender
                    });
                }
            }
        }
    }

    public void ForceChangeQuestState(string questID, CompletionState state, UID sender)
    {
        SendCommand(new ForceChangeQuestStateCmd()
        {
            QuestID = questID,
            State = state,
            Sender = sender
        });
    }

    public void ForceCompleteQuest(string questID, UID sender)
    {
        SendCommand(new ForceCompleteQuestCmd()
        { 
            QuestID = questID,
            Sender = sender
        });
    }

    private void ForceChangeQuestStateCmdHandler(ForceChangeQuestStateCmd cmd)
    {
        if (!HasAuthority)
            return;

        // An unknown quest, or one already in the requested state, is ignored with no dirty mark
        // and no RPC.
        Quest quest = Quests.FirstOrDefault(q => q.ID == cmd.QuestID);
        if (quest == null || quest.QuestState == cmd.State)
            return;

        quest.ForceChangeState(cmd.State);
        SetDirty("Quest state was forced to change");

        SendRpc(new QuestStateChangeRpc()
        {
            QuestID = quest.ID,
            State = quest.QuestState,
            Sender = cmd.Sender
        });

        // Unlike the event path, this handler also raises OnQuestStateChange directly, in addition
        // to sending the RPC.
        OnQuestStateChange(quest.ID, quest.QuestState, cmd.Sender);
    }
    
    private void ForceCompleteQuestCmdHandler(ForceCompleteQuestCmd cmd)
    {
        if (!HasAuthority)
            return;

        Quest quest = Quests.FirstOrDefault(q => q.ID == cmd.QuestID);
        if (quest == null || quest.QuestState == CompletionState.Completed)
            return;

        quest.ForceComplete();
        SetDirty("Quest was force completed");

        SendRpc(new QuestStateChangeRpc()
        {
            QuestID = quest.ID,
            State = quest.QuestState,
            Sender = cmd.Sender
        });

        OnQuestStateChange(quest.ID, quest.QuestState, cmd.Sender);
    }

    private void QuestStepCompleteRpcHandler(QuestStepCompleteRpc rpc)
    {
        OnQuestStepComplete(rpc.QuestID, rpc.StepID);
    }

    private void QuestStateChangeRpcHandler(QuestStateChangeRpc rpc)
    {
        OnQuestStateChange(rpc.QuestID, rpc.State, rpc.Sender);
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Identity.RegisterCommandHandler<NotifyEventCmd>(NotifyEventCmdHandler);
        Identity.RegisterCommandHandler<ForceChangeQuestStateCmd>(ForceChangeQuestStateCmdHandler);
        Identity.RegisterCommandHandler<ForceCompleteQuestCmd>(ForceCompleteQuestCmdHandler);
        
        Identity.RegisterRPCHandler<QuestStateChangeRpc>(QuestStateChangeRpcHandler);
        Identity.RegisterRPCHandler<QuestStepCompleteRpc>(QuestStepCompleteRpcHandler);


        // Only the authority adds XML quests that are missing from the current data, so loaded
        // data gains new entries while existing quests keep their progress.
        if (hasAuthority)
            TryAddNewQuests();
    }
    
    private void TryAddNewQuests()
    {
        XmlDocument doc = GetXML();
        XmlNodeList nodes = doc.GetElementsByTagName("Quest");
        
        // The id attribute is checked before parsing, so known quests are never rebuilt, and null
        // results from Quest.FromXML are dropped.
        foreach (Quest quest in nodes.OfType<XmlElement>()
                                     .Where(x => !Data.QuestByID.ContainsKey(x.Attributes["id"].Value))
                                     .Select(Quest.FromXML)
                                     .Where(x => x != null))
        {
            Data.QuestByID.Add(quest.ID, quest);
        }
    }

    public Quest GetQuestById(string id)
    {
        Quest result = null;
        Data.QuestByID.TryGetValue(id, out result);
        return result;
    }

    public bool HasQuest(string id)
    {
        return Data.QuestByID.ContainsKey(id);
    }

    /// <summary>
    /// An unknown ID is logged and treated as not completed.
    /// </summary>
    public bool IsQuestCompleted(string id)
    {
        Quest quest = GetQuestById(id);

        if (quest == null)
        {
            Debug.LogError("There is no quest with current ID (" + id + ") in Dictionary");
            return false;
        }

        return quest.QuestState == CompletionState.Completed;
    }

    public bool IsTaskCompleted(string questId, string taskId)
    {
        Quest quest = GetQuestById(questId);

        QuestStep step = null;

        if (quest == null)
            Debug.LogError("There is no quest with current ID (" + questId + ") in Dictionary");
        else
        {
            step = quest.GetStep(taskId);

            if (step == null)
                Debug.LogError("There is no such step(ID = " + taskId + ") in quest with ID " + questId);
        }

        // Returns false when either the quest or the step is missing, after logging which one.
        return step != null && step.IsCompleted;
    }
    
    public override void CreateInitialData()
    {
        base.CreateInitialData();

        // Sorts main quests before side quests (false orders before true), then by descending
        // Priority, before building the dictionary. Two quests with the same ID make ToDictionary
        // throw.
        Data.QuestByID = GetXML()
            .GetElementsByTagName("Quest")
            .OfType<XmlElement>()
            .Select(Quest.FromXML)
            .Where(x => x != null)
            .OrderBy(x => x.IsSideQuest)
            .ThenByDescending(x => x.Priority)
            .ToDictionary(x => x.ID, x => x);
    }
}

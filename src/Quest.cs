/*
 * Holds one quest's identity, ordering and completion state over a tree of QuestStep objects
 * rooted at m_Root. A Quest is built from XML through FromXML or from the network through the
 * reader constructor. Serialize writes fields in the same order that constructor reads them.
 * Events go through NotifyEvent into the step tree, and the step IDs the tree reports drive
 * UpdateQuestState from Inactive to Active to Completed. m_Steps holds the flattened tree and is
 * filled at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Transport;

/// <summary>An active or completed quest.</summary>
public class Quest
{
    /// <summary>The current active tasks.</summary>
    public List<QuestStep> GetProgress(List<QuestStep> list = null)
    {
        // A supplied list is not cleared here, so its existing entries are kept and then filtered
        // along with the new ones.
        List<QuestStep> result = list ?? new List<QuestStep>();
        m_Root.GetCurrentSteps(result);
        int i = 0;
        // Removes steps with a null or empty ID in place. i only advances when nothing was
        // removed, so the element that shifted into slot i is still checked. Example: IDs [a, "",
        // b] become [a, b].
        while (i < result.Count)
        {
            if (string.IsNullOrEmpty(result[i].ID))
            {
                result.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
        return result;
    }

    /// <summary>Gets all the quest steps, including the selectors.</summary>
    public IEnumerable<QuestStep> Steps => m_Steps;


    private const int DefaultPriority = 5;

    private readonly List<QuestStep> m_Steps = new List<QuestStep>();
    private QuestStep m_Root;

    private void UpdateSteps()
    {
        m_Steps.Clear();
        m_Root.GetSteps(m_Steps);
    }

    public Quest(NetworkReader reader)
    {
        // The read order must match Serialize: ID, IsSideQuest, Priority, the state byte, then the
        // step tree.
        ID = reader.ReadString();
        IsSideQuest = reader.ReadBoolean();
        Priority = reader.ReadInt32();
        QuestState = (CompletionState)reader.ReadByte();
        m_Root = QuestStep.Deserialize(reader);
        m_Root.GetSteps(m_Steps);
    }

    public Quest(string id, bool isSideQuest, int priority, QuestStep root)
    {
        ID = id;
        m_Root = root;
        IsSideQuest = isSideQuest;
        Priority = priority;
        // A quest built from data starts Inactive until an event reports a completed step.
        QuestState = CompletionState.Inactive;
        m_Root.GetSteps(m_Steps);
    }

    /// <summary>The ID of the quest.</summary>
    public string ID { get; private set; }

    /// <summary>If the quest is not primary (main).</summary>
    public bool IsSideQuest { get; private set; }

    /// <summary>The order of the quest. Quests with the lowest values are sorted first.</summary>
    public int Priority { get; private set; }

    /// <summary>Current state of the quest.</summary>
    public CompletionState QuestState { get; private set; }

    /// <summary>
    /// This list is shared by every Quest instance and cleared on each GetCurrentStep call, so it
    /// is reused rather than allocated per call.
    /// </summary>
    private static readonly List<QuestStep> s_StepsCacheForGetCurrentStep =
        new List<QuestStep>(10);

    /// <summary>Gets the current quest step.</summary>
    public QuestStep GetCurrentStep()
    {
        s_StepsCacheForGetCurrentStep.Clear();
        GetProgress(s_StepsCacheForGetCurrentStep);
        // The last remaining step with an ID counts as current. The result is null when no step
        // has an ID.
        return s_StepsCacheForGetCurrentStep.Count > 0
            ? s_StepsCacheForGetCurrentStep[s_StepsCacheForGetCurrentStep.Count - 1]
            : null;
    }

    /// <summary>Gets a quest step by its ID.</summary>
    public QuestStep GetStep(string stepId)
    {
        // Searches m_Steps in order, so the first step with a repeated ID wins. Returns null when
        // none matches.
        return Steps.FirstOrDefault(x => x.ID == stepId);
    }

    /// <summary>Sends an event to a quest.</summary>
    public bool NotifyEvent(QuestEvent evt, List<string> result)
    {
        // The step tree appends step IDs to result, and that list alone decides whether the quest
        // becomes Active.
        m_Root.NotifyEvent(evt, result);
        return UpdateQuestState(result);
    }

    /// <summary>Mark quest as completed, ignoring whether it was actually completed or not.</summary>
    public void ForceComplete()
    {
        List<string> result = new List<string>(20);
        // Completes the whole step tree, so the IsCompleted check in UpdateQuestState moves the
        // quest to Completed.
        m_Root.ForceComplete(result);
        UpdateQuestState(result);
    }

    /// <summary>Manually sets the Quest state.</summary>
    public void ForceChangeState(CompletionState state)
    {
        // Sets the state directly without touching the step tree, so a later event can still move
        // it through UpdateQuestState.
        QuestState = state;
    }

    private bool UpdateQuestState(List<string> completedStepIds)
    {
        bool isStateChanged = false;

        // Activate the quest this is the first event to have an effect on this quest.
        if (completedStepIds.Any() && QuestState == CompletionState.Inactive)
        {
            QuestState = CompletionState.Active;
            isStateChanged = true;
        }

        // All steps performed and the quest is completed.
        if (m_Root.IsCompleted)
        {
            QuestState = CompletionState.Completed;
            isStateChanged = true;
        }
        return isStateChanged;
    }

    public override string ToString()
    {
        return string.Format("{0}({1})", ID, QuestState);
    }

    /// <summary>Deserializes the quest from xml.</summary>
    public static Quest FromXML(XmlNode xmlNode)
    {
        try
        {
            // If the id attribute is missing, this line throws. Like every failure in this block,
            // it is logged and turns into a null return.
            string id = xmlNode.Attributes["id"].Value;
            bool isSideQuest = xmlNode.GetAttrValue("secondary", false, bool.Parse);
            // A missing priority falls back to DefaultPriority (5). A missing secondary attribute
            // makes the quest a main quest.
            int priority = xmlNode.GetAttrValue("priority", DefaultPriority, int.Parse);
            if (!xmlNode.HasChildNodes)
            {
                throw new Exception(string.Format("Quest '{0}' has no steps!", id));
            }

            // Only the first child node is parsed as the root step; further children are ignored.
            QuestStep root = QuestStep.FromXML(xmlNode.FirstChild);
            return new Quest(id, isSideQuest, priority, root);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
            return null;
        }
    }

    /// <summary>Serializes the quest to network.</summary>
    public void Serialize(NetworkWriter writer)
    {
        writer.Write(ID);
        writer.Write(IsSideQuest);
        writer.Write(Priority);
        // The state goes out as one byte, matching the cast in the reader constructor.
        writer.Write((byte)QuestState);
        QuestStep.Serialize(m_Root, writer);
    }
}

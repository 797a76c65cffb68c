/*
 * Shows or hides its game object depending on whether one quest step is complete. It sets the
 * visibility once on initialization. If the step is still open, it listens for that step and flips
 * the object when the step completes.
 */
using NetObjects;
using UnityEngine;

public class QuestStepDependentVisibility : NetBehaviourWithoutData
{
    private enum VisibilityType
    {
        Show,
        Hide
    }

    private bool VisibilityAfterStep => m_VisibilityTypeAfterCompleteStep == VisibilityType.Show;
    /// <summary>
    /// The before-step visibility is always the opposite: Show after completion means hidden
    /// before.
    /// </summary>
    private bool VisibilityBeforeStep => !VisibilityAfterStep;

    [SerializeField] private string m_QuestID;
    [SerializeField] private string m_QuestStep;

    [SerializeField] private VisibilityType m_VisibilityTypeAfterCompleteStep = VisibilityType.Show;

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);

        if (Locator.QuestSystem.IsTaskCompleted(m_QuestID, m_QuestStep))
        {
            gameObject.SetActive(VisibilityAfterStep);
            return;
        }

        gameObject.SetActive(VisibilityBeforeStep);

        Locator.QuestSystem.OnQuestStepComplete += OnQuestStepComplete;
    }

    public override void OnUninit()
    {
        base.OnUninit();

        // Also covers the case where the step was already complete, since removing a handler that
        // is not subscribed does nothing.
        Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
    }

    private void OnQuestStepComplete(string questId, string stepId)
    {
        if (questId == m_QuestID && stepId == m_QuestStep)
        {
            gameObject.SetActive(VisibilityAfterStep);
            Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
        }
    }
}

/*
 * Consumes one Generator quest item if one is held, returning whether it was consumed.
 */
using UnityEngine;

public static class TerminalUtility
{
    public static bool ConsumeGenerator()
    {
        var questSystem = QuestSystem.GetInstance();

        if (questSystem.CheckQuestItem("Generator"))
        {
            questSystem.RemoveQuestItem("Generator");
            return true;
        }

        return false;
    }
}

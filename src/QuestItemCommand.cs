/*
 * Command "questitem" that adds one quest item with the id in param[1] to the QuestSystem
 * singleton. It does this only when that system has authority; otherwise it logs an error and
 * returns.
 */
using UnityEngine;

class QuestItemCommand : ConsoleCommand
{
    public QuestItemCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "questitem <id> - add quest item <id>"; }
    }

    public override void Perform(string[] param)
    {
        var qs = QuestSystem.GetInstance();
        if (!qs.HasAuthority)
        {
            Debug.LogError("Calling 'questitem' without authority. This is temporary not allowed.");
            return;
        }

        qs.AddQuestItem(new Item(param[1], 1));
    }
}

/*
 * A QuestSystem whose Awake does nothing, so all setup happens in OnInit, which adds the Locator
 * object creator's quest storage and quest item storage.
 */
using UnityEngine;

public class PlayerQuestSystem : QuestSystem
{
    protected override void Awake()
    {
        // NOTE: Intentionally empty!!!
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        ((IQuestSystemConfig)this).AddQuestStorage(Locator.ObjectCreator.QuestStorage);
        ((IQuestSystemConfig)this).SetQuestItemStorage(Locator.ObjectCreator.QuestItemStorage);
    }
}

/// <summary>
/// Kinds of quest-task dependencies; QuestSystem.NotifyEvent takes one with its value, and
/// QuestEvent.Legacy turns each into its quest event.
/// </summary>
public static class TaskDependency
{
    public enum DependencyType
    {
        NONE,
        PickUp,
        LevelUp,
        Kill,
        Build,
        Research,
        Craft,
        Drop,
        CompleteTask,
        Start,
        Reached,
        Use,
        Collect,
        MouseAction,
        QuestEvent,
        Equip,
        Roast,
        BringRandom
    }
}

/// <summary>
/// Writable quest storage that forces completion or state changes and passes quest events, each
/// call tagged with a sender UID.
/// </summary>
public interface IQuestStorage : IQuestStorageReadOnly
{
	void ForceCompleteQuest(string questID, KeyValueStorage.UID sender);

	void ForceChangeQuestState(string questID, CompletionState state, KeyValueStorage.UID sender);

	void NotifyEvent(QuestEvent evt, KeyValueStorage.UID sender);
}

/// <summary>
/// Setup contract that adds quest storages, writable or read-only, and sets the tracker and item
/// storage.
/// </summary>
public interface IQuestSystemConfig
{
	void AddQuestStorage(IQuestStorage storage);

	void AddQuestStorageReadOnly(IQuestStorageReadOnly storage);

	void SetQuestTracker(QuestTracker tracker);

	void SetQuestItemStorage(QuestItemStorage itemStorage);
}

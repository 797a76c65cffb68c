/*
 * Read-only quest storage with all, active and completed quest lists, lookups by id, and events
 * for step completion and state change.
 */
using System;
using System.Collections.Generic;

public interface IQuestStorageReadOnly
{
	IEnumerable<Quest> Quests { get; }

	IEnumerable<Quest> ActiveQuests { get; }

	IEnumerable<Quest> CompletedQuests { get; }

	event Action<string, string> OnQuestStepComplete;

	event Action<string, CompletionState, KeyValueStorage.UID> OnQuestStateChange;

	Quest GetQuestById(string id);

	bool HasQuest(string id);

	bool IsQuestCompleted(string id);

	bool IsTaskCompleted(string questId, string taskId);
}

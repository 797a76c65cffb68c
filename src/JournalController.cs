/*
 * Holds the journal window's inspector references and state: the current tab, the quests, quest
 * items and stats screens, per-tab selector objects and labels, rects and scrollbars for the quest
 * and objective lists, line prefabs, a quest item object, and lists for quest lines, objective
 * lines and quest items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class JournalController : MonoBehaviour {

	/// <summary>
	/// None plus four tabs: Current, Completed, QuestItems and Stats.
	/// </summary>
	[System.Serializable] public enum JournalTab {None, Current, Completed, QuestItems, Stats};
	public JournalTab currentJournalTab;

	[SerializeField] private string myID = "journal";

	[SerializeField] private CanvasGroup tabCompletedCanvasGroup;

	[SerializeField] private GameObject screenQuests;
	[SerializeField] private GameObject toggleActiveButton;
	[SerializeField] private GameObject screenItems;
	[SerializeField] private GameObject screenStats;

	/// <summary>
	/// Both arrays start with four slots; values serialized in the inspector replace them.
	/// </summary>
	[SerializeField] private GameObject[] tabSelector = new GameObject[4];
	[SerializeField] private Text[] tabText = new Text[4];

	[SerializeField] private RectTransform questListMaskRect;
	[SerializeField] private RectTransform questListRect;
	[SerializeField] private RectTransform listSeparatorRect;
	[SerializeField] private RectTransform listSecondaryRect;
	[SerializeField] private RectTransform descriptionRect;
	[SerializeField] private RectTransform toggleActiveRect;

	[SerializeField] private RectTransform objectiveListRect;
	[SerializeField] private RectTransform objectiveListMaskRect;

	[SerializeField] private RectTransform questInventoryRect;

	[SerializeField] private Text currentQuestName;
	[SerializeField] private Text currentQuestDesc;
	[SerializeField] private GameObject questListLine;
	[SerializeField] private GameObject objectiveListLine;

	List<GameObject> questList = new List<GameObject>();
	List<GameObject> objectiveList = new List<GameObject>();
	QuestListLine currentQuestListLine;
	QuestListLine currentPriorityQuestListLine;
	[SerializeField] private Text toggleActiveButtonText;

	[SerializeField] private Scrollbar questListScrollbar;
	[SerializeField] private Scrollbar objectiveListScrollbar;

	bool isInit;
	bool haveCompletedQuests;
	/// <summary>
	/// Default 12.275, replaceable in the inspector.
	/// </summary>
	[SerializeField] private float toggleActiveOffset = 12.275f;

	[SerializeField] private QuestItem questItemObject;
	List<QuestItem> questItemsList = new List<QuestItem>();
}

/*
 * Exposes a static Instance and a HasInstance check. It also holds anchors and prefabs for quest
 * objects and new-quest notices, the current quest object and its controller, journal references
 * and the completion state.
 */
using UnityEngine;
using BrandNewUI;

public class QuestPanelUI : MonoBehaviour
{
    public static QuestPanelUI Instance { get; private set; }
    public static bool HasInstance { get { return Instance != null; } }

    public RectTransform questObjectAnchor;
    public RectTransform questNotifAnchor;
    public GameObject questObject;
    public GameObject newQuestNotification;
    private GameObject currentQuestObject;
    private QuestObjectController currentQuestObjectController;

    public JournalController MyJournal { get; set; }
    public JournalIcon JournalIcon;


    private string currentQuestID = string.Empty;


    private bool questCompletionOn;
}

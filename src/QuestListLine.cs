/*
 * Holds a quest list row's name text, priority flag, owning journal, quest, and current and
 * inactive flags.
 */
using UnityEngine;
using UnityEngine.UI;


public class QuestListLine : MonoBehaviour
{
    [SerializeField] private Text questNameText;
    [SerializeField] private Image priorityFlag;

    private JournalController myJournal;

    private Quest myQuest;

    private bool isCurrent;
    private bool isNonActive;
}

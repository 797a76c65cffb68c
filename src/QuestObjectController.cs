/*
 * Shows the current quest task in a panel that slides in from one panel width left of its anchor
 * after Start. SetText reads the quest title and task info from keys built from the quest and task
 * ids, uppercased. SetCompletionText instead shows the title with a completed message and stores a
 * completion task id. GetTaskID returns whichever task id was stored last, and PressHide toggles
 * the quest body.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BrandNewUI;

public class QuestObjectController : MonoBehaviour
{
    [SerializeField] private GameObject questBody;
    [SerializeField] private Text questNameText;
    [SerializeField] private Text questObjectiveText;

    public string myQuestID = string.Empty;
    public string myTaskID = string.Empty;

    private RectTransform thisRect;

    private Vector2 startPosition;

    private bool isHidden;


    private void Awake()
    {
        thisRect = GetComponent<RectTransform>();
        thisRect.anchoredPosition = startPosition = new Vector2(-thisRect.sizeDelta.x, 0);
    }

    private void Start()
    {
        thisRect.anchoredPosition = startPosition;
        StartCoroutine(MovePosition());
    }

    public void SetText(string _questid, string _taskid)
    {
        BackgroundSound.instance.PlaySound("QuestAppend");

		myQuestID = _questid;
        myTaskID = _taskid;

        LocalizationSystem loc = LocalizationSystem.GetInstance();
        questNameText.text = loc.GetText("Quest:" + myQuestID + "_title").ToUpper();
        questObjectiveText.text = loc.GetText("Quest:" + myQuestID + ":" + myTaskID + "_info").ToUpper();

        // For this quest and task the info text is read again through the T extension instead of
        // LocalizationSystem.GetText, then uppercased.
        if (myQuestID == "IRIS816Flight" && myTaskID == "TryToFind")
        {
            string inputCode = StringExtention.T("Quest:IRIS816Flight:TryToFind_info").ToUpper();

            questObjectiveText.text = inputCode;
        }
    }
    public void SetCompletionText(string _questid)
    {
        myQuestID = _questid;

        // For example, quest "Q1" stores task id "Q1_completion", which GetTaskID then returns.
        myTaskID = _questid + "_completion";

        LocalizationSystem loc = LocalizationSystem.GetInstance();
        questNameText.text = loc.GetText("Quest:" + myQuestID + "_title").ToUpper();
        questObjectiveText.text = loc.GetText("Interface:QuestCompleted").ToUpper();

		BackgroundSound.instance.PlaySound("QuestCompletion");
    }

    public string GetTaskID()
    {
        return myTaskID;
    }


    private IEnumerator MovePosition()
    {
        while (thisRect.anchoredPosition.x < 0)
        {
            thisRect.anchoredPosition = Vector2.Lerp(thisRect.anchoredPosition, Vector2.zero, Time.deltaTime * 10.0f);
            yield return new WaitForEndOfFrame();
        }
    }

    public void PressHide()
    {
        BackgroundSound.instance.PlaySound("MouseClick");

        // isHidden starts false, so the first press hides the body and the second shows it again.
        isHidden = !isHidden;

        questBody.SetActive(!isHidden);
    }
}

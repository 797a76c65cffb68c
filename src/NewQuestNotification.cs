/*
 * Shows a sliding notice when a player starts a quest. SetQuest stores the quest id, fills both
 * text fields with the localized, uppercased message plus a click hint, posts the plain message to
 * chat and plays a sound. On Start the panel slides from one panel width left of its anchor toward
 * the anchor, while a second coroutine destroys the object after timeToShow seconds. Click tracks
 * the stored quest, then stops both coroutines and destroys the object at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewQuestNotification : MonoBehaviour
{
    [SerializeField] private float timeToShow = 5.0f;

    [SerializeField] private RectTransform animatedRect;
    [SerializeField] private Text mainText;
    [SerializeField] private Text fakeText;


    private Vector2 startPosition;


    private void Awake()
    {
        // The offset is the rect's own width, so a 300-wide panel starts at x = -300, fully left
        // of its anchor.
        animatedRect.anchoredPosition = startPosition = new Vector2(-animatedRect.sizeDelta.x, 0);
    }

    private void Start()
    {
        animatedRect.anchoredPosition = startPosition;
        StartCoroutine(MovePosition());
        StartCoroutine(ClickWaiter());
    }

    private string questId;
    public void SetQuest (string _username, string _questId)
    {
        questId = _questId;

        Dictionary<string, string> KeyValues = new Dictionary<string, string>()
        {
            {"[username]", _username },
            {"[quest]", ("Quest:" + _questId + "_title").T() }
        };

        // The chat copy two lines below comes from a second T call without the
        // ColorOrangeDecorator callback, the click hint or uppercasing.
        string new_text = "Message:PlayerStartedQuest".T(KeyValues, (str) => str.ColorOrangeDecorator());
        new_text += "\n" + "Interface:ClickToActivate".T();
        new_text = new_text.ToUpper();

        mainText.text = fakeText.text = new_text;
        ("Message:PlayerStartedQuest".T(KeyValues)).ToChat();

        BackgroundSound.instance.PlaySound("QuestAppend");
    }

    private IEnumerator MovePosition()
    {
        while (animatedRect.anchoredPosition.x < 0)
        {
            // Each frame covers Time.deltaTime * 10 of the remaining gap, about a sixth at 60 fps;
            // the loop runs while x is below 0.
            animatedRect.anchoredPosition = Vector2.Lerp(animatedRect.anchoredPosition, Vector2.zero, Time.deltaTime * 10.0f);
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator ClickWaiter()
    {
        yield return new WaitForSeconds(timeToShow);

        Destroy(gameObject);
    }
    public void Click()
    {
        BackgroundSound.instance.PlaySound("MouseClick");

        // Track is called only when another quest is tracked.
        if (QuestSystem.GetInstance().TrackedQuestID != questId)
        {
            QuestSystem.GetInstance().Track(questId);
        }

        StopAllCoroutines();
        Destroy(gameObject);
    }
}

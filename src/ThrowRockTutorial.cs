/*
 * Shows the "Tip:10" tip, localized and uppercased, in both text fields of a panel that slides in
 * from the left. Awake places the panel one panel width left of its anchor, and each frame closes
 * Time.deltaTime * 10 of the remaining gap. Click plays a sound and stops only the slide.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ThrowRockTutorial : MonoBehaviour
{
    [SerializeField] private RectTransform animatedRect;
    [SerializeField] private Text mainText;
    [SerializeField] private Text fakeText;

    private Vector2 startPosition;


    private void Awake()
    {
        animatedRect.anchoredPosition = startPosition = new Vector2(-animatedRect.sizeDelta.x, 0);
    }

    private void Start()
    {
        mainText.text = fakeText.text = "Tip:10".T().ToUpper();

        animatedRect.anchoredPosition = startPosition;
        StartCoroutine(MovePosition());
    }

    private IEnumerator MovePosition()
    {
        while (animatedRect.anchoredPosition.x < 0)
        {
            animatedRect.anchoredPosition = Vector2.Lerp(animatedRect.anchoredPosition, Vector2.zero, Time.deltaTime * 10.0f);
            yield return new WaitForEndOfFrame();
        }
    }

    public void Click()
    {
        BackgroundSound.instance.PlaySound("MouseClick");

        StopAllCoroutines();
    }
}

/*
 * Shows one chat line and removes it after a delay. Each Set method writes the text, and the
 * system and error variants also set a colour. All three then start Showing, which waits 4 seconds
 * of scaled time and then starts FadeOut. FadeOut lowers alpha over another 4 seconds, then
 * removes this line from the chat controller's messageLines list and destroys the object. Only
 * player messages fade the separate nickname Text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MessagesLineController : MonoBehaviour
{
    [SerializeField] private GameObject mainTextObject;
    [SerializeField] private GameObject nicknameTextObject;

    /// <summary>
    /// Must be assigned before a fade ends, because FadeOut removes this line from its list.
    /// </summary>
    public GameChatController gameChatController;

    private Text mainTextText;
    private Text nicknameTextText;

    public void SetPlayerMessage(string _nickname, string _text)
    {
        mainTextText = mainTextObject.GetComponent<Text>();
        nicknameTextText = nicknameTextObject.GetComponent<Text>();

        // The nickname is written into both Texts; in the main text it is wrapped in a rich-text
        // color tag.
        mainTextText.text = "<color=#0000>" + _nickname + ":</color> " + _text;
        nicknameTextText.text = _nickname + ":";
        nicknameTextObject.SetActive(true);

        StartCoroutine(Showing(true));
    }

    public void SetSystemMessage(string _text)
    {
        mainTextText = mainTextObject.GetComponent<Text>();
        mainTextText.color = Singleton<ColorSystem>.GetInstance().GetColor("lightblue");
        mainTextText.text = _text;

        StartCoroutine(Showing(false));
    }

    public void SetErrorMessage(string _text)
    {
        mainTextText = mainTextObject.GetComponent<Text>();
        mainTextText.color = Singleton<ColorSystem>.GetInstance().GetColor("red");
        mainTextText.text = _text;

        StartCoroutine(Showing(false));
    }

    /// <summary>
    /// Uses Time.deltaTime, so a time scale of 0 holds the message on screen.
    /// </summary>
    IEnumerator Showing(bool _isPlayer)
    {
        float duration = 4;
        float currentTime = 0;
        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        StartCoroutine(FadeOut(_isPlayer));
    }

    /// <summary>
    /// Alpha falls linearly, for example 0.5 at 2 of 4 seconds. RGB is kept, so the colour set
    /// earlier survives. The nickname Text is only faded for player messages, since only
    /// SetPlayerMessage fetches it.
    /// </summary>
    IEnumerator FadeOut(bool _isPlayer)
    {
        float duration = 4;
        float currentTime = 0;
        while (currentTime < duration)
        {
            float value = Mathf.Lerp(1, 0, currentTime / duration);
            mainTextText.color = new Color(mainTextText.color.r, mainTextText.color.g, mainTextText.color.b, value);
            if (_isPlayer)
            {
                nicknameTextText.color = new Color(nicknameTextText.color.r, nicknameTextText.color.g, nicknameTextText.color.b, value);
            }
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        gameChatController.messageLines.Remove(this);
        Destroy(gameObject);
    }
}

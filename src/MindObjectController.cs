/*
 * Three separate bubbles, mind, speech and chat. Each setter writes its text and activates its own
 * rect, and nothing in this class hides them again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MindObjectController : MonoBehaviour
{
    [SerializeField] private RectTransform mindRect;
    [SerializeField] private RectTransform speechRect;
    [SerializeField] private RectTransform chatRect;

    [SerializeField] private Text mindText;
    [SerializeField] private Text speechText;
    [SerializeField] private Text chatText;

    public void SetMind(string _text)
    {
        mindText.text = _text;
        mindRect.gameObject.SetActive(true);
    }

    public void SetSpeech(string _text)
    {
        speechText.text = _text;
        speechRect.gameObject.SetActive(true);
    }

    public void SetChat(string _text)
    {
        chatText.text = _text;
        chatRect.gameObject.SetActive(true);
    }
}

/*
 * Runs the in-game chat panel. One Text holds the whole rich-text log, trimmed to about 5000
 * characters, and prefab line objects show the latest messages, at most seven. Player, system and
 * error messages each append a coloured line to the log and create a line object. Input is cut to
 * 400 characters with at most one warning per second. A message is posted only when editing ends
 * with Enter held.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameChatController : MonoBehaviour
{
    [SerializeField] private GameObject 
        chatWindowObject = null,
        sayTextObject = null,
        inputTextObject = null,
        chatTextObject = null,
        messagesListObject = null,
        messagesMaskObject = null;

    [SerializeField] private InputField chatInputField = null;
    [SerializeField] private MessagesLineController messagesLineObject;

    private Text sayTextText,
            inputTextText,
            chatTextText;
    private RectTransform   sayTextRect,
                            inputTextRect,
                            chatTextRect,
                            messagesListRect,
                            messagesMaskRect,
                            gameChatRect;

    bool  pointerIn, 
          tooManyCharactersActive,
          unstuckCooldown;	
    [HideInInspector] public List<MessagesLineController> messageLines;

    private CanvasGroup _canvasGroup = null;

    void Start()
    {
        inputTextText = inputTextObject.GetComponent<Text>();
        inputTextRect = inputTextObject.GetComponent<RectTransform>();

        sayTextText = sayTextObject.GetComponent<Text>();
        sayTextRect = sayTextObject.GetComponent<RectTransform>();

        chatTextText = chatTextObject.GetComponent<Text>();
        chatTextRect = chatTextObject.GetComponent<RectTransform>();

        messagesListRect = messagesListObject.GetComponent<RectTransform>();
        messagesMaskRect = messagesMaskObject.GetComponent<RectTransform>();

        gameChatRect = gameObject.GetComponent<RectTransform>();
        
        _canvasGroup = GetComponent<CanvasGroup>();

        sayTextText.text = LocalizationSystem.GetInstance().GetText("Interface:chatsay") + ":";
    	
        // The label shrinks to fit its localized text, and the freed width goes to the input field
        // less five units. A 100-wide label whose text needs 60 frees 40, so a 300-wide input
        // grows to 335.
        float widthOffset = sayTextRect.sizeDelta.x - sayTextText.preferredWidth;
        sayTextRect.sizeDelta = new Vector2(sayTextText.preferredWidth, sayTextRect.sizeDelta.y);

        inputTextRect.sizeDelta = new Vector2(inputTextRect.sizeDelta.x + widthOffset - 5, inputTextRect.sizeDelta.y);
    }

    public void SetActive(bool active)
    {
        _canvasGroup.SetActive(active);
    }

    private void OuternalChatMessage(int senderNetId, string textMessage)
    {
    }

    public void Toggle(bool isOpened)
    {
        chatWindowObject.SetActive(isOpened);

        if (isOpened)
        {
            // Opening collapses the message mask to zero height and focuses the input a frame
            // later. Closing sets the mask to the panel height minus the mask's offset and returns
            // the log text to its start position.
            messagesMaskRect.sizeDelta = new Vector2(messagesMaskRect.sizeDelta.x, 0);

            StartCoroutine(ChatActitvateWaiter());
        }
        else
        {
            messagesMaskRect.sizeDelta = new Vector2(messagesMaskRect.sizeDelta.x, gameChatRect.sizeDelta.y - messagesMaskRect.anchoredPosition.y);
            chatTextRect.anchoredPosition = Vector2.zero;
        }
    }

    IEnumerator ChatActitvateWaiter()
    {
        // The input field is focused only after the frame in which its window was activated.
        yield return new WaitForEndOfFrame();

        chatInputField.ActivateInputField();
    }

    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            chatInputField.ActivateInputField();
        }
    }
    
    public void OnPointerEnter()
    {
        pointerIn = true;
    }

    public void OnPointerExit()
    {
        pointerIn = false;
    }

    IEnumerator TooManyCharactersCooldown()
    {
        // The flag stays set for one second, so GameChatOnInput shows the too-many-characters
        // error at most once per second.
        tooManyCharactersActive = true;
        GameChatErrorMessage(StringExtention.T("Message:TooManyCharacters"));
        yield return new WaitForSeconds(1);
        tooManyCharactersActive = false;
    }
    public void GameChatOnInput(string _text)
    {
        if (_text.Length > 400)
        {
            // Writing the first 400 characters back into the field is what enforces the limit.
            chatInputField.text = _text.Substring(0, 400);
            if (!tooManyCharactersActive)
            {
                StartCoroutine(TooManyCharactersCooldown());
            }
        }
    }

    public void GameChatInputEnd(string _text)
    {
        // If editing ends without Enter held, the text stays in the field and nothing is sent.
        if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
        {
            _text = _text.Trim();

            chatInputField.text = string.Empty;

            // Text that trims to empty, such as whitespace only, is not posted, though the field
            // is still cleared.
            if (_text != string.Empty)
            {
                GameChatMessagePlayer(Profile.netNick, _text);
            } 
        }
    }

    MessagesLineController CreateMessage()
    {
        // The log is trimmed from the oldest line until it is at most 5000 characters; with no
        // newline left, trimming stops and the remaining text is kept whole.
        while (chatTextText.text.Length > 5000)
        {
            int index = chatTextText.text.IndexOf("\n");
            if (index < 0)
                break;
            chatTextText.text = chatTextText.text.Substring(index + 1);
        }
        
        MessagesLineController messageGO;

        messageGO = Instantiate(messagesLineObject, messagesListObject.transform.position, Quaternion.identity);
        
        messageGO.gameChatController = this;
        
        // Parenting with worldPositionStays false places the line by the list's layout rather than
        // by the spawn position.
        messageGO.transform.SetParent(messagesListObject.transform, false);
        messageGO.transform.localScale = Vector3.one;

        messageLines.Add(messageGO);

        // The new line is added first, so reaching eight destroys the oldest and leaves seven.
        // With seven lines, an eighth makes eight, then the first is removed.
        if (messageLines.Count >= 8)
        {
            Destroy(messageLines[0].gameObject);
            messageLines.Remove(messageLines[0]);
        }

        return messageGO;
    }

    IEnumerator UnstuckCooldown()
    {
        unstuckCooldown = true;
        yield return new WaitForSeconds(15);
        unstuckCooldown = false;
    }

    public void GameChatMessagePlayer(string _nickname, string _text, bool isLocal = true)
    {
        GameChatMessage(_nickname, _text);

        // The log always receives the full text; only the copy passed to LocalChatWindow is cut to
        // 150 characters plus an ellipsis.
        if (_text.Length > 150)
        {
            _text = _text.Substring(0, 150) + "...";
        }

        LocalChatWindow(_text);
    }

    public void GameChatMessage(string _nickname, string _text)
    {
        // A newline goes only between entries, so the log never starts with a blank line.
        if (chatTextText.text != string.Empty)
        {
            chatTextText.text += "\n";
        }

        // The nickname is wrapped in a rich-text color tag holding the orange palette color as an
        // RGBA hex string; the message itself follows uncoloured.
        chatTextText.text += "<color=#" + ColorUtility.ToHtmlStringRGBA(Singleton<ColorSystem>.GetInstance().GetColor("orange")) + ">" + _nickname + ":</color> " + _text;

        CreateMessage().SetPlayerMessage(_nickname, _text);
    }

    public static void LocalChatWindow(string _text)
    {
    }

    public static void MultiplayerChatWindow(Player _logic, string _text)
    {
    }

    public void GameChatSystemMessage(string _text)
    {
        // Returns if Start has not yet looked up the log text, so system messages sent earlier are
        // dropped; GameChatErrorMessage does the same.
        if (chatTextText == null)
            return;

        if (chatTextText.text != string.Empty)
        {
            chatTextText.text += "\n";
        }

        chatTextText.text += "<color=#" + ColorUtility.ToHtmlStringRGBA(Singleton<ColorSystem>.GetInstance().GetColor("lightblue")) + ">" + _text + "</color>";

        CreateMessage().SetSystemMessage(_text);
    }

    public void GameChatErrorMessage(string _text)
    {
        if (chatTextText == null)
            return;

        if (chatTextText.text != string.Empty)
        {
            chatTextText.text += "\n";
        }

        chatTextText.text += "<color=#" + ColorUtility.ToHtmlStringRGBA(Singleton<ColorSystem>.GetInstance().GetColor("red")) + ">" + _text + "</color>";

        CreateMessage().SetErrorMessage(_text);
    }
}

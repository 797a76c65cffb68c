/*
 * Plays a branching chat between Laura, the player and game narration, and shows the reply choices
 * in a UI panel. On Start it replays every dialog part id saved in chatLog straight away, then
 * carries on from the last one; with an empty log it begins at part "S". After that,
 * AddingDialogPart and NextDialogPart drive each other: a part is logged and written one line per
 * second, and NextDialogPart then either queues the following part or builds option buttons. The
 * dialog then waits until OptionClicked runs the chosen part. badAnswers is shared between the
 * replay and the live branching, and once it reaches 3 the bad choices lead to the ending parts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TwilightZone;

public class LauraChatWindow : MonoBehaviour
{
    /// <summary>
    /// Only a CloseWindow call whose id equals this value destroys the window.
    /// </summary>
    public string myID = "laurachat";
    /// <summary>
    /// Text blocks are filled in list order, and a block takes new text until its length passes
    /// 1750 characters.
    /// </summary>
    public List<LauraChatPart> chatTexts;
    public RectTransform chatTextsRect;
    public RectTransform optionsRect;
    public Scrollbar scrollbar;
    public Image caret;
    public LauraChatOption chatOption;
    public List<LauraDialogPart> dialogList;
    /// <summary>
    /// Holds the ids of the parts played, in order. AddingDialogPart appends to it and Start
    /// replays it, so every part appears here once per play.
    /// </summary>
    public List<string> chatLog;
    List<LauraChatOption> curOptions = new List<LauraChatOption>();

    /// <summary>
    /// Bad choices made so far. For example, choosing Vb and then Vd gives 2, so the next Vg makes
    /// 3 and leads to D8 instead of D7.
    /// </summary>
    int badAnswers = 0;


    /// <summary>
    /// These hold RGBA hex strings with no leading '#', so AddDialog adds the '#' inside its color
    /// tags.
    /// </summary>
    string cOrange;
    string cPurple;
    string cLightBlue;

    private void Awake()
    {
        cOrange = ColorUtility.ToHtmlStringRGBA(Singleton<ColorSystem>.GetInstance().GetColor("orange"));
        cPurple = ColorUtility.ToHtmlStringRGBA(Singleton<ColorSystem>.GetInstance().GetColor("purple"));
        cLightBlue = ColorUtility.ToHtmlStringRGBA(Singleton<ColorSystem>.GetInstance().GetColor("lightblue"));
    }

    private void Start()
    {
        //вывод лога диалога
        if (chatLog.Count != 0)
        {
            // The loop runs over a copy because NextDialogPart starts AddingDialogPart.
            // StartCoroutine runs that coroutine up to its first yield at once, so chatLog.Add
            // happens while this loop is still going.
            foreach (string part in chatLog.ToList())
            {
                // Logged parts are written with no delay. An id that dialogList lacks adds no
                // text, but it still takes part in the checks below.
                LauraDialogPart _part = dialogList.Find(d => d.id == part);
                if (_part != null)
                {
                    foreach (string _dialog in _part.dialogs)
                    {
                        chatTextsRect.hasChanged = false;
                        DialogDistributor(_part, _dialog);
                    }
                }

                //обработка варианта ответов там еще и добавление нового диалога далее
                if (part == chatLog.Last())
                    NextDialogPart(part);
                else if (part == "Vb" || part == "Vd" || part == "Vg" || part == "Vi" || part == "Vk" || part == "Vo")
                    badAnswers += 1;
            }
            // The content is resized once after the whole replay rather than after every line.
            UpdateChatRect();
        }
        //начало диалога если истории нет
        else
            NextDialogPart("");


        //меняем за кареткой
        StartCoroutine(CaretBlink());
    }

    /// <summary>
    /// Turns the caret on and off every 0.85 seconds for as long as the coroutine runs.
    /// </summary>
    IEnumerator CaretBlink()
    {
        while (true)
        {
            caret.enabled = !caret.enabled;
            yield return new WaitForSeconds(0.85f);
        }
    }

    /// <summary>
    /// Maps the id of the part that just ended to what follows. A "D" part ends with either a
    /// follow-on part or a set of option ids, and a chosen "V" part leads to the next "D" part. E,
    /// F and L have no case, so the dialog stops after them. dialogList must hold every id named
    /// here, because AddingDialogPart reads the id of the part it is given.
    /// </summary>
    void NextDialogPart(string _previous)
    {
        List<string> options = new List<string>();
        
        switch (_previous)
        {
            //Варианты
            case "":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "S")));
                break;

            case "S":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D1")));
                break;
            case "D1":
                options.Add("Va");
                options.Add("Vb");
                CreateOptions(options);
                break;

            case "Va":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D2")));
                break;
            case "Vb":
                badAnswers += 1;
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D3")));
                break;

            case "D2":
                options.Add("Vj");
                options.Add("Vg");
                CreateOptions(options);
                break;

            case "D3":
                options.Add("Vc");
                options.Add("Vd");
                CreateOptions(options);
                break;


            case "Vc":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D4")));
                break;
            case "Vd":
                badAnswers += 1;
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D5")));
                break;

            case "D4":
                options.Add("Vj");
                options.Add("Vg");
                CreateOptions(options);
                break;

            case "D5":
                options.Add("Ve");
                options.Add("Vf");
                CreateOptions(options);
                break;


            case "Ve":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D6")));
                break;
            case "Vf":

                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "E")));
                break;

            case "D6":
                options.Add("Vj");
                options.Add("Vg");
                CreateOptions(options);
                break;

            case "Vg":
                badAnswers += 1;
                // badAnswers was already raised just above, so the third bad answer in total goes
                // to D8.
                if (badAnswers < 3)
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D7")));
                else
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D8")));
                break;

            case "D7":
                options.Add("Vh");
                options.Add("Vi");
                CreateOptions(options);
                break;

            case "D8":

                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "E")));
                break;


            case "Vh":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D9")));
                break;
            case "Vi":
                badAnswers += 1;
                if (badAnswers < 3)
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D10")));
                else
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D11")));
                break;

            case "D9":
                options.Add("Vj");
                CreateOptions(options);
                break;
            case "D10":
                options.Add("Vj");
                CreateOptions(options);
                break;

            case "D11":

                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "E")));
                break;


            case "Vj":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D12")));
                break;
            case "Vk":
                badAnswers += 1;
                if (badAnswers < 3)
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D13")));
                else
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D14")));
                break;

            case "D12":
                options.Add("Vn");
                options.Add("Vk");
                CreateOptions(options);
                break;

            case "D13":
                options.Add("Vl");
                options.Add("Vm");
                CreateOptions(options);
                break;

            case "D14":

                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "E")));
                break;


            case "Vl":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D15")));
                break;
            case "Vm":

                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "E")));
                break;

            case "D15":
                options.Add("Vn");
                CreateOptions(options);
                break;

            case "Vn":

                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D16")));
                break;

            case "D16":
                options.Add("Vo");
                CreateOptions(options);
                break;

            case "Vo":
                badAnswers += 1;
                if (badAnswers < 3)
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D17")));
                else
                    StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D18")));
                break;

            // This is the only four-way choice, and CreateOptions shuffles its order like the
            // others.
            case "D17":
                options.Add("Vp");
                options.Add("Vq");
                options.Add("Vr");
                options.Add("Vs");
                CreateOptions(options);
                break;

            case "D18":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "E")));
                break;


            case "Vp":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D19")));
                break;

            case "Vq":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D20")));
                break;
            case "Vr":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D21")));
                break;
            case "Vs":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "D22")));
                break;

            case "D19":
                // Only Vp leads to F, while the other three choices all lead to L.
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "F")));
                break;
            case "D20":
            case "D21":
            case "D22":
                StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == "L")));
                break;

        }
    }

    /// <summary>
    /// Picks the speaker style from the first letter of the part id. D means Laura, V means the
    /// player, and S, E, F and L mean narration. Parts with any other first letter are written
    /// nowhere.
    /// </summary>
    void DialogDistributor(LauraDialogPart _dialogPart, string _dialog)
    {
        switch (_dialogPart.id[0])
        {
            case 'S':
                // In S parts the third line is styled as narration, so an S part needs at least
                // three lines. The check compares text, so any line equal to the third one is
                // styled the same way.
                if (_dialog != _dialogPart.dialogs[2])
                    AddDialog(_dialog, false, false);
                else
                    AddDialog(_dialog, false, false, true);
                break;
            case 'D':
                AddDialog(_dialog, true, false);
                break;
            case 'V':
                AddDialog(_dialog, false, true);
                break;
            case 'E':
            case 'F':
            case 'L':
                AddDialog(_dialog, false, false, true);
                break;
        } 
    }

    /// <summary>
    /// Builds one rich-text message: a blank line first unless nothing has been written yet, then
    /// either a whole orange narration line or a colored speaker name followed by the line.
    /// </summary>
    void AddDialog(string _locid, bool _isLaura, bool _isPlayer, bool _isGame = false)
    {
        string _text = "";
        // Only the first block is checked, because it is always filled first, so it is empty only
        // before the first message.
        if (chatTexts[0].chatText.text != "")
            _text += "\n\n";
        if (_isGame)
            _text += "<color=#" + cOrange + ">";
        else
        {
            if (_isLaura)
                _text += "<color=#" + cPurple + ">" +"Interface:LauraChat:Laura".T() + ":</color> ";
            if (_isPlayer)
                _text += "<color=#" + cLightBlue + ">" + Profile.netNick + ":</color> ";
        }

        _text += _locid.T();

        if (_isGame)
            _text += "</color>";


        // The message goes into the first block that is not yet full. The limit is checked after
        // appending, so a block can run past 1750 by one message. When every block is full, the
        // message is dropped.
        foreach (LauraChatPart part in chatTexts)
        {
            if (!part.isFull)
            {
                if (!part.chatText.gameObject.activeInHierarchy)
                    part.chatText.gameObject.SetActive(true);

                part.chatText.text += _text;

                if (part.chatText.text.Length > 1750)
                    part.isFull = true;
                break;
            }
        }
    }

    /// <summary>
    /// Sets the content height to the sum of the preferred heights of the active blocks, then moves
    /// the scrollbar to value 0.
    /// </summary>
    void UpdateChatRect()
    {
        float _height = 0;
        foreach (LauraChatPart part in chatTexts)
        {
            if (part.chatText.gameObject.activeInHierarchy)
                _height += part.chatText.preferredHeight;
        }
        chatTextsRect.sizeDelta = new Vector2(chatTextsRect.sizeDelta.x, _height);

        scrollbar.value = 0;
        StartCoroutine(ForcedScrollbarDown());
    }

    /// <summary>
    /// Resets the value again on each of the next three frames, so layout updates after the resize
    /// don't leave the scrollbar somewhere else.
    /// </summary>
    IEnumerator ForcedScrollbarDown()
    {
        for (int i = 0; i < 3; i += 1)
        {
            scrollbar.value = 0;
            yield return null;
        }
    }

    /// <summary>
    /// The id is logged before any line is shown, so a part stopped halfway is still replayed in
    /// full next time.
    /// </summary>
    IEnumerator AddingDialogPart(LauraDialogPart _dialogPart)
    {
        //для лога
        chatLog.Add(_dialogPart.id);

        foreach (string _dialog in _dialogPart.dialogs)
        {
            yield return new WaitForSeconds(1);
            chatTextsRect.hasChanged = false;
            DialogDistributor(_dialogPart, _dialog);
            UpdateChatRect();
        }

        //продолжение диалога (в соответствии с предыдущим)
        NextDialogPart(_dialogPart.id);
    }

    /// <summary>
    /// Shuffles the list in place, then builds one button per option. Random.Range with integers
    /// excludes its maximum, so index i swaps with a random index from i to Count-1. For example,
    /// with two options the first swaps with itself or with the second.
    /// </summary>
    void CreateOptions(List<string> options)
    {
        //перемешка
        for (int i = 0; i < options.Count; i += 1)
        {
            string temp = options[i];
            int randomIndex = UnityEngine.Random.Range(i, options.Count);
            options[i] = options[randomIndex];
            options[randomIndex] = temp;
        }


        foreach (string option in options)
        {
            LauraDialogPart _dialog = dialogList.Find(d => d.id == option);
            // The button shows the first line of the option's own part, and clicking it then plays
            // that part as player lines.
            CreateOption(option, _dialog.dialogs[0]);
        }
    }

    public void CreateOption(string _id, string _locid)
    {
        LauraChatOption _option = Instantiate(chatOption, Vector3.zero, Quaternion.identity);
        // SetParent keeps the world transform here, so the local scale is set back to one
        // afterwards to undo any change from the new parent.
        _option.transform.SetParent(optionsRect);
        _option.transform.localScale = Vector3.one;

        _option.SetData(_id, _locid);
        curOptions.Add(_option);
    }

    /// <summary>
    /// Removes every current button before playing the chosen part, so the same choice can't be
    /// started twice.
    /// </summary>
    public void OptionClicked(string _id)
    {
        BackgroundSound.instance.PlaySound("MouseClick");

        foreach (LauraChatOption option in curOptions)
            Destroy(option.gameObject);
        curOptions.Clear();

        StartCoroutine(AddingDialogPart(dialogList.Find(d => d.id == _id)));
    }

    public void CloseWindowButton()
    {
        // This only plays the click sound; closing happens in CloseWindow.
        BackgroundSound.instance.PlaySound("MouseClick");
    }

    public void CloseWindow(string _id)
    {
        if (_id == myID)
            Destroy(gameObject);
    }
}

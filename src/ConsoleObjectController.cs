/*
 * Drives the in-game console window: text typed into a UI input field is echoed into a scrolling
 * log, stored in a command history and run as a command from this window's own CommandStorage. The
 * log text and the history list are read and written on a ConsoleController component on the same
 * object. This class keeps only the history cursor and the half-typed input. While the window is
 * open, a mapping set takes every input action except those that close the window or focus the
 * field. Commands the local player raises from elsewhere enter through the same AddConsoleMessage
 * path as typed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrandNewUI;


/// <summary>
/// Окно игровой консоли: ввод команд, история команд и вывод сообщений.
/// </summary>
public class ConsoleObjectController : PlayerUIBehaviour, IConsole
{
    /// <summary>
    /// Максимальная длина вводимой строки.
    /// </summary>
    private const int MaxInputLength = 200;

    /// <summary>
    /// Максимальная длина журнала консоли.
    /// </summary>
    private const int MaxLogLength = 5000;

    /// <summary>
    /// Owner of ConsoleLog and ConsoleCommandHistory, fetched in Awake, so Print and the history
    /// methods must not run before Awake.
    /// </summary>
    private ConsoleController consoleController;

    [SerializeField]
    private InputField consoleInput;

    /// <summary>
    /// Checked for null before each write, so the log still grows in ConsoleController when no text
    /// component is assigned.
    /// </summary>
    public Text consoleText;

    [SerializeField]
    private RectTransform consoleTextRect;

    /// <summary>
    /// Cursor into the command history: 0..Count-1 point at a stored command, and Count means the
    /// fresh line past the newest entry, where the saved draft lives.
    /// </summary>
    private int curConsoleCommandHistoryID;
    /// <summary>
    /// True while the warning coroutine runs, so the too-long warning prints at most once per
    /// second.
    /// </summary>
    private bool tooManyCharactersActive;
    private MappingSet m_Mappings;
    private CommandStorage commands;
    private LocalPlayerServiceLocator m_Locator;
    private SimpleWindow m_SimpleWindow;

    /// <summary>
    /// Text the field held when editing last ended or history was last browsed; Escape puts it back
    /// into the field.
    /// </summary>
    private string curConsoleInputText = string.Empty;
    /// <summary>
    /// Draft typed before the first Up press from the end of history, restored when Down brings the
    /// cursor back to Count.
    /// </summary>
    private string savedConsoleInputText = string.Empty;


    /// <summary>
    /// Список доступных команд.
    /// </summary>
    public IEnumerable<ConsoleCommand> Commands
    {
        get { return commands; }
    }


    public LocalPlayerServiceLocator Locator
    {
        // Found lazily by searching the scene for a NetManager and then cached, so a NetManager
        // must exist in the scene when this is first read.
        get { return m_Locator ?? (m_Locator = FindObjectOfType<NetManager>().LocalPlayerServiceLocator); }
    }


    public Player LocalPlayer
    {
        get { return Locator.LocalPlayer; }
    }


    private SimpleWindow SimpleWindow
    {
        get { return m_SimpleWindow ?? (m_SimpleWindow = GetComponent<SimpleWindow>()); }
    }


    /// <summary>
    /// Закрытие окна консоли.
    /// </summary>
    private void CloseWindow(InputKeyActionType type)
    {
        // Only key-down reacts; any other InputKeyActionType passed by the mapping is ignored.
        if (type == InputKeyActionType.Down)
        {
            SimpleWindow.Close();
        }
    }


    /// <summary>
    /// Переход к вводу команды.
    /// </summary>
    private void EnterCommand(InputKeyActionType type)
    {
        if (type == InputKeyActionType.Down)
        {
            consoleInput.Select();
        }
    }


    private void Awake()
    {
        // The storage is built with this window as its IConsole, so every command receives this
        // window.
        commands = new CommandStorage(this);

        // Все остальные действия ввода блокируются, пока открыта консоль.
        Dictionary<InputAction, Action<InputKeyActionType>> mappings = new Dictionary<InputAction, Action<InputKeyActionType>>();

        // None and the three actions mapped below are skipped so that the later Add calls do not
        // throw on a duplicate key.
        foreach (InputAction action in Enum.GetValues(typeof(InputAction)))
        {
            if (action == InputAction.None || action == InputAction.Console || action == InputAction.Back || action == InputAction.Chat)
            {
                continue;
            }

            mappings.Add(action, keyType => { });
        }

        // Console and Back both close the window, while Chat focuses the input field instead.
        mappings.Add(InputAction.Console, CloseWindow);
        mappings.Add(InputAction.Back, CloseWindow);
        mappings.Add(InputAction.Chat, EnterCommand);

        // The dictionary is copied before it goes to the mapping set, which is registered only
        // while the window is open.
        m_Mappings = new MappingSet("Console", new Dictionary<InputAction, Action<InputKeyActionType>>(mappings));
        consoleController = GetComponent<ConsoleController>();
    }


    private void Start()
    {
        // Focuses the field when the component first runs, so typing can start without a click.
        consoleInput.ActivateInputField();
    }


    /// <summary>
    /// Предупреждение о слишком длинной строке, не чаще раза в секунду.
    /// </summary>
    private IEnumerator TooManyCharactersCooldown()
    {
        tooManyCharactersActive = true;
        // Passed with fromConsole false, so the warning goes into the log but is neither stored in
        // history nor parsed as a command.
        AddConsoleMessage("<i>* " + StringExtention.T("Message:TooManyCharacters") + "</i>", false, true);
        yield return new WaitForSeconds(1f);
        tooManyCharactersActive = false;
    }


    /// <summary>
    /// Изменение текста в поле ввода.
    /// </summary>
    public void ConsoleOnInput(string _text)
    {
        // Example: pasting 250 characters leaves the first 200 in the field and starts the
        // warning, unless one is already showing.
        if (_text.Length > MaxInputLength)
        {
            consoleInput.text = _text.Substring(0, MaxInputLength);

            if (!tooManyCharactersActive)
            {
                StartCoroutine(TooManyCharactersCooldown());
            }
        }
    }


    /// <summary>
    /// Окончание ввода в поле консоли.
    /// </summary>
    public void ConsoleInputEnd(string _text)
    {
        // Escape runs nothing: the field goes back to the saved text, and focus is dropped at the
        // end of the frame.
        if (Input.GetKey(KeyCode.Escape))
        {
            consoleInput.text = curConsoleInputText;
            StartCoroutine(InputDeselectDelay());
            return;
        }

        // Whitespace-only input is cleared without an echo or an incorrect-command message, and
        // the field is refocused so the next command can be typed straight away.
        if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
        {
            _text = _text.Trim();
            consoleInput.text = string.Empty;
            curConsoleInputText = string.Empty;

            if (_text != string.Empty)
            {
                AddConsoleMessage(_text, true, true);
            }

            consoleInput.ActivateInputField();
            return;
        }

        // Any other way of ending the edit, such as clicking away, keeps the typed text as what
        // Escape restores later.
        curConsoleInputText = consoleInput.text;
    }


    public void OnInputSelect()
    {
    }


    public void OnInputDeselect()
    {
    }


    /// <summary>
    /// Снятие выделения с поля ввода в конце кадра.
    /// </summary>
    private IEnumerator InputDeselectDelay()
    {
        yield return new WaitForEndOfFrame();
        EventSystem.current.SetSelectedGameObject(null);
    }


    /// <summary>
    /// Установка текста журнала.
    /// </summary>
    public void SetHistoryLog(string _log)
    {
        consoleText.text = _log;
        // After the visible log is replaced, the cursor moves to Count, so the next Up arrow
        // recalls the newest stored command.
        curConsoleCommandHistoryID = consoleController.ConsoleCommandHistory.Count;
    }


    /// <summary>
    /// Вывод сообщения в журнал консоли.
    /// </summary>
    public void Print(string message)
    {
        // The newline separates entries, so an empty log gets no leading blank line.
        if (consoleController.ConsoleLog != string.Empty)
        {
            consoleController.ConsoleLog += "\n";
        }

        consoleController.ConsoleLog += message;

        // The oldest whole lines are dropped until the log fits in 5000 characters. A single line
        // longer than the limit is cut down to its last 5000 characters.
        while (consoleController.ConsoleLog.Length > MaxLogLength)
        {
            int lineEnd = consoleController.ConsoleLog.IndexOf("\n");

            if (lineEnd < 0)
            {
                consoleController.ConsoleLog = consoleController.ConsoleLog.Substring(consoleController.ConsoleLog.Length - MaxLogLength);
                break;
            }

            // Example: a 5010-character log whose first line is 30 characters loses those 30 and
            // their newline, leaving 4979.
            consoleController.ConsoleLog = consoleController.ConsoleLog.Substring(lineEnd + 1);
        }

        if (consoleText != null)
        {
            consoleText.text = consoleController.ConsoleLog;
        }
    }


    /// <summary>
    /// Добавление сообщения и выполнение команды, если сообщение пришло из консоли.
    /// </summary>
    public void AddConsoleMessage(string _text, bool fromConsole = true, bool print = true)
    {
        // The flags give three uses. With both true, the text is echoed, stored and run. With
        // fromConsole true and print false, it is run silently without history, as remote commands
        // marked hidden are. With fromConsole false, it is only printed.
        if (print)
        {
            Print(_text);
        }

        if (fromConsole)
        {
            if (print)
            {
                // Only echoed commands enter the history, and the cursor jumps to the new end so
                // Up recalls this line next.
                consoleController.ConsoleCommandHistory.Add(_text);
                curConsoleCommandHistoryID = consoleController.ConsoleCommandHistory.Count;
            }

            // Split on single spaces with empty entries kept, so a leading or doubled space yields
            // empty tokens; only typed input is trimmed first. The whole array, name included,
            // goes to Perform.
            string[] param = _text.Split(new string[] { " " }, StringSplitOptions.None);
            // The name must equal param[0] exactly, including case.
            ConsoleCommand command = commands.FirstOrDefault(c => c.Name == param[0]);

            if (command != null)
            {
                // A throwing command is reported in the log and in Unity's console, and the
                // exception does not propagate further.
                try
                {
                    command.Perform(param);
                }
                catch (Exception exception)
                {
                    Print("Exception thrown while trying to perform command:\n" + exception.Message);
                    Debug.LogException(exception);
                }
            }
            else
            {
                Print("<i>* Incorrect command, try \"help\" to get the list of commands</i>");
            }
        }
    }


    /// <summary>
    /// Перемещение по истории команд стрелками.
    /// </summary>
    protected override void OnUpdate()
    {
        // Up does nothing at index 0; leaving position Count first saves the current draft so Down
        // can bring it back.
        if (Input.GetKeyDown(KeyCode.UpArrow) && curConsoleCommandHistoryID > 0)
        {
            if (curConsoleCommandHistoryID == consoleController.ConsoleCommandHistory.Count)
            {
                savedConsoleInputText = consoleInput.text;
            }

            curConsoleCommandHistoryID--;
            consoleInput.text = curConsoleInputText = consoleController.ConsoleCommandHistory[curConsoleCommandHistoryID];
            consoleInput.caretPosition = consoleInput.text.Length;
            consoleInput.selectionFocusPosition = 0;
        }

        // Example with 3 stored commands: from cursor 1, Down shows entry 2; from 2 it reaches 3,
        // which equals Count, so the saved draft returns; at 3, Down does nothing.
        if (Input.GetKeyDown(KeyCode.DownArrow) && curConsoleCommandHistoryID < consoleController.ConsoleCommandHistory.Count)
        {
            curConsoleCommandHistoryID++;

            if (curConsoleCommandHistoryID == consoleController.ConsoleCommandHistory.Count)
            {
                consoleInput.text = curConsoleInputText = savedConsoleInputText;
            }
            else
            {
                consoleInput.text = curConsoleInputText = consoleController.ConsoleCommandHistory[curConsoleCommandHistoryID];
            }

            consoleInput.caretPosition = consoleInput.text.Length;
            consoleInput.selectionFocusPosition = 0;
        }
    }


    protected override void OnInit()
    {
        // Opening and closing the window registers and unregisters the mapping set, so actions are
        // swallowed only while the console is open.
        SimpleWindow.Opened += OnWindowOpened;
        SimpleWindow.Closed += OnWindowClosed;
        // The same three handlers are removed in OnUninit, which keeps subscriptions balanced.
        LocalPlayer.OnRemoteConsoleCommand += OnRemoteCommand;
    }


    private void OnWindowClosed()
    {
        MappingController.UnregisterMapping(m_Mappings);
    }


    private void OnWindowOpened()
    {
        MappingController.RegisterMapping(m_Mappings);
    }


    /// <summary>
    /// Выполнение команды, пришедшей извне.
    /// </summary>
    private void OnRemoteCommand(string commandText, bool showInConsole)
    {
        AddConsoleMessage(commandText, true, showInConsole);
    }


    protected override void OnUninit()
    {
        SimpleWindow.Opened -= OnWindowOpened;
        SimpleWindow.Closed -= OnWindowClosed;
        LocalPlayer.OnRemoteConsoleCommand -= OnRemoteCommand;
    }


    /// <summary>
    /// Удаление последней строки журнала и последней команды из истории.
    /// </summary>
    public void DeleteLastLine()
    {
        int lastLineStart = consoleController.ConsoleLog.LastIndexOf('\n');
        consoleController.ConsoleLog = consoleController.ConsoleLog.Substring(0, lastLineStart);

        if (consoleText != null)
        {
            consoleText.text = consoleController.ConsoleLog;
        }

        consoleController.ConsoleCommandHistory.RemoveAt(consoleController.ConsoleCommandHistory.Count - 1);
        // The log and the history are trimmed together, and the cursor is reset to the new end of
        // the history.
        curConsoleCommandHistoryID = consoleController.ConsoleCommandHistory.Count;
    }


    /// <summary>
    /// Forwards to MonoBehaviour.StartCoroutine, so coroutines started through the interface run on
    /// this component and stop when it is disabled or destroyed.
    /// </summary>
    Coroutine IConsole.StartCoroutine(IEnumerator coroutine)
    {
        return base.StartCoroutine(coroutine);
    }
}

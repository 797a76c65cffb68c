/*
 * Implements the console interface with Unity's immediate-mode GUI. A draggable window shows the
 * accumulated output and an input field, and a strip to its left lists command lines that ran
 * without throwing, each a button that runs it again. Input is split on "&&", and each part is
 * matched against this console's own CommandStorage by its first space-separated token. Draw uses
 * GUILayout, so its owner must call it from an OnGUI pass. Coroutines are delegated to the shared
 * JobMaker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


/// <summary>
/// Консоль, отрисовываемая через IMGUI.
/// </summary>
public class IMGUIConsole : IConsole
{
    private CommandStorage m_CommandStorage;
    private Vector2 m_ScrollPosition;
    private Vector2 m_UsedCommandsScrollPosition;
    private LocalPlayerServiceLocator m_Locator;
    /// <summary>
    /// All output in one growing buffer with no length limit; Clear replaces it.
    /// </summary>
    private StringBuilder m_OutputLines = new StringBuilder();
    private string m_Input = string.Empty;
    /// <summary>
    /// Command lines that ran without throwing; being a set, a repeated command adds no second
    /// button.
    /// </summary>
    private HashSet<string> m_Inputs = new HashSet<string>();


    public IMGUIConsole()
    {
        m_CommandStorage = new CommandStorage(this);
    }


    public LocalPlayerServiceLocator Locator
    {
        // Found lazily through a scene search for a NetManager and then cached, so a NetManager
        // must exist when this is first read.
        get { return m_Locator ?? (m_Locator = UnityEngine.Object.FindObjectOfType<NetManager>().LocalPlayerServiceLocator); }
    }


    public Player LocalPlayer
    {
        get { return Locator.LocalPlayer; }
    }


    IEnumerable<ConsoleCommand> IConsole.Commands
    {
        get { return m_CommandStorage; }
    }


    /// <summary>
    /// Отрисовка окна консоли и списка выполненных команд слева от него.
    /// </summary>
    public Rect Draw(Rect rect)
    {
        // The strip is 150 pixels wide and sits directly left of the window; for example, a window
        // at x = 300 gets a strip from x = 150 to x = 300.
        GUILayout.BeginArea(new Rect(rect.x - 150f, rect.y, 150f, rect.height));
        m_UsedCommandsScrollPosition = GUILayout.BeginScrollView(m_UsedCommandsScrollPosition, false, false);

        // Loops over a copy because a click runs ProcessInput, which can add to m_Inputs while the
        // loop is running.
        foreach (string usedCommand in m_Inputs.ToArray())
        {
            if (!Event.current.isKey && GUILayout.Button(usedCommand))
            {
                m_Input = usedCommand;
                ProcessInput();
            }
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();

        // Returns the window rect after any drag, so the caller can pass it back next frame to
        // keep the position.
        return GUILayout.Window(0, rect, DrawWindow, "Console");
    }


    private void DrawWindow(int id)
    {
        GUILayout.BeginVertical();
        m_ScrollPosition = GUILayout.BeginScrollView(m_ScrollPosition, false, true);
        GUILayout.TextArea(m_OutputLines.ToString(), GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));
        GUILayout.EndScrollView();

        GUILayout.BeginHorizontal();
        m_Input = GUILayout.TextField(m_Input, GUILayout.ExpandWidth(true));

        if (GUILayout.Button("Submit"))
        {
            ProcessInput();
        }

        if (GUILayout.Button("Clear"))
        {
            Clear();
        }

        // Return is read from the raw key event while the window draws, so pressing it submits
        // just as the button does.
        if (Event.current.isKey && Event.current.keyCode == KeyCode.Return)
        {
            ProcessInput();
        }

        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUI.DragWindow();
    }


    /// <summary>
    /// Выполнение введённых команд, разделённых "&&".
    /// </summary>
    private void ProcessInput()
    {
        // Example: "god && fps" prints and runs "god", then "fps"; empty pieces, as from "&&&&",
        // are removed by the split.
        foreach (string part in m_Input.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries))
        {
            string commandText = part.Trim();
            commandText = commandText.Replace("/r", string.Empty).Replace("/n", string.Empty);

            if (string.IsNullOrEmpty(commandText))
            {
                return;
            }

            // The echo already ends with a newline, so Print appends none.
            Print(commandText + "\n");

            string[] param = commandText.Split(new string[] { " " }, StringSplitOptions.None);
            // Matching is exact and case-sensitive on the first single-space token; the whole
            // array, name included, goes to Perform.
            ConsoleCommand command = m_CommandStorage.FirstOrDefault(c => c.Name == param[0]);

            if (command != null)
            {
                try
                {
                    command.Perform(param);
                    // Recorded only after Perform returns, so a throwing command gets no quick-run
                    // button.
                    m_Inputs.Add(commandText);
                }
                catch (Exception exception)
                {
                    Print("Exception thrown by command:\n" + exception.Message);
                    Debug.LogException(exception);
                }
            }
            else
            {
                Print("Incorrect command, try \"help\" to get the list of commands");
            }
        }

        // The field is cleared once every part has run.
        m_Input = string.Empty;
    }


    private void Clear()
    {
        m_Input = string.Empty;
        m_Inputs.Clear();
        m_OutputLines = new StringBuilder();
    }


    public void Print(string output)
    {
        // Each message ends on its own line, because a newline is added only when one is not
        // already there.
        if (output[output.Length - 1] != '\n')
        {
            output += "\n";
        }

        m_OutputLines.Append(output);
    }


    public Coroutine StartCoroutine(IEnumerator coroutine)
    {
        // Coroutines run on the shared JobMaker object, because this console is not a component
        // and cannot host them itself.
        return JobMaker.jobMaker.StartCoroutine(coroutine);
    }


    public void DeleteLastLine()
    {
    }
}

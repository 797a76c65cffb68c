/*
 * Unity component that only stores the console's log text and its command history as publicly
 * settable properties, with no logic.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConsoleController : MonoBehaviour
{
    private string consoleLog;
    
    public string ConsoleLog { get { return consoleLog; } set { consoleLog = value; } }

    private List<string> consoleCommandHistory = new List<string>();
    public List<string> ConsoleCommandHistory { get { return consoleCommandHistory; } set { consoleCommandHistory = value; } }
}

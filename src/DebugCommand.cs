/*
 * Console command that also acts as Unity's log handler. Its first run installs it in place of the
 * existing handler. After that it mirrors enabled log types into the console and still forwards
 * every message to the saved handler. The argument toggles one type, or "all"/"none" sets every
 * type at once, and each run prints the status of all five types.
 */
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class DebugCommand : ConsoleCommand, ILogHandler
{
    /// <summary>
    /// Handler that was installed before this one; a non-null value also marks that the swap has
    /// been done.
    /// </summary>
    private ILogHandler defaultLogHandler;

    /// <summary>
    /// Per-type switch for console mirroring; all five types start disabled, and only these keys
    /// exist.
    /// </summary>
    private Dictionary<LogType, bool> logLevelStatus = new Dictionary<LogType, bool>
    {
        { LogType.Error , false },
        { LogType.Assert, false },
        { LogType.Warning, false },
        { LogType.Log, false },
        { LogType.Exception, false}
    };

    public DebugCommand(IConsole console) : base(console)
    {
    }

    private void InitIfNeccessary()
    {
        // Guard so the handler is captured once; a second swap would save this object and forward
        // to itself.
        if (defaultLogHandler != null)
        {
            return;
        }
        defaultLogHandler = Debug.unityLogger.logHandler;
        Debug.unityLogger.logHandler = this;
    }

    public override string Description
    {
        get { return "debug [log|warning|assert|error|exception] - toggles logs of selected level in this console"; }
    }

    private LogType ParseType(string type)
    {
        switch (type)
        {
            case "log":
                return LogType.Log;
            case "warning":
                return LogType.Warning;
            case "assert":
                return LogType.Assert;
            case "error":
                return LogType.Error;
            case "exception":
                return LogType.Exception;
            default:
                // Unknown names throw here, so "debug foo" ends in an ArgumentException rather
                // than a printed message.
                throw new ArgumentException("Unknown log type: " + type);
        }
    }

    private static string TypeToString(LogType type)
    {
        switch (type)
        {
            case LogType.Log:
                return "log";
            case LogType.Warning:
                return "warning";
            case LogType.Assert:
                return "assert";
            case LogType.Error:
                return "error";
            case LogType.Exception:
                return "exception";
            default:
                throw new ArgumentException("Unknown log type: " + type);
        }
    }

    public override void Perform(string[] param)
    {
        InitIfNeccessary();
        if (param.Length > 1)
        {
            var arg = param[1];
            switch (arg)
            {
                case "all":
                    // The keys are copied with ToList because assigning to the dictionary while
                    // enumerating Keys would throw.
                    foreach (var key in logLevelStatus.Keys.ToList())
                    {
                        logLevelStatus[key] = true;
                    }
                    break;
                case "none":
                    foreach (var key in logLevelStatus.Keys.ToList())
                    {
                        logLevelStatus[key] = false;
                    }
                    break;
                default:
                    var c = ParseType(arg);
                    // Flips one type, so running "debug warning" twice turns it on and then off.
                    logLevelStatus[c] = !logLevelStatus[c];
                    break;
            }
        }
        foreach (var keyValue in logLevelStatus)
        {
            console.Print(TypeToString(keyValue.Key) + " : " + (keyValue.Value ? "enabled" : "disabled"));
        }
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        if (logLevelStatus[LogType.Exception])
        {
            console.Print(exception.ToString());
        }
        if (defaultLogHandler != null)
        {
            defaultLogHandler.LogException(exception, context);
        }
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        // The message is formatted here only for the console copy; the raw format and args go to
        // the saved handler.
        if (logLevelStatus[logType])
        {
            console.Print(string.Format(format, args));
        }
        if (defaultLogHandler != null)
        {
            defaultLogHandler.LogFormat(logType, context, format, args);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Restricted log that logs the message only if it has not been logged for a particular key
/// </summary>
/// <remarks>
/// This can be used to limit the flood of debug logs in editor
/// </remarks>
public class DebugLogLimiter<T>
{
    /// <summary>
    /// Only the first call for a key logs; later calls with the same key return false even if the
    /// message differs. Log, LogWarning and LogError share one key set.
    /// </summary>
    public bool Log(T key, string log, Object context = null)
    {
        if (m_LoggedCombos.Add(key))
        {
            Debug.Log(log, context);
            return true;
        }
        return false;
    }

    public bool LogWarning(T key, string log, Object context = null)
    {
        if (m_LoggedCombos.Add(key))
        {
            Debug.LogWarning(log, context);
            return true;
        }
        return false;
    }

    public bool LogError(T key, string log, Object context = null)
    {
        if (m_LoggedCombos.Add(key))
        {
            Debug.LogError(log, context);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Never cleared, so keys accumulate for the life of the limiter and a null key needs a set
    /// that accepts null.
    /// </summary>
    private HashSet<T> m_LoggedCombos = new HashSet<T>();
}

/// <summary>
/// A limiter that uses the log message as is as the key.
/// </summary>
public class SimpleDebugLogLimiter
{
    /// <summary>
    /// Different text counts as a new key, so messages that embed changing values are never
    /// suppressed.
    /// </summary>
    public bool Log(string log, Object context = null)
    {
        return m_Limiter.Log(log, log, context);
    }

    public bool LogWarning(string log, Object context = null)
    {
        return m_Limiter.LogWarning(log, log, context);
    }

    public bool LogError(string log, Object context = null)
    {
        return m_Limiter.LogError(log, log, context);
    }

    private DebugLogLimiter<string> m_Limiter = new DebugLogLimiter<string>();
}

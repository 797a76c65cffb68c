using System;
using UnityEngine;

/// <summary>
/// Common contract for a settings entry: edits stay local until Apply pushes them to the game and
/// prefs.
/// </summary>
public abstract class Option : IDisposable
{
    public event Action OnValueChange = () => { };

    bool disposed;

    /// <summary>
    /// Load runs here before any derived constructor body, so overrides must not rely on fields
    /// those constructors set.
    /// </summary>
    protected Option()
    {
        Load();
    }

    public abstract void Load();
    public abstract string Name { get; }

    /// <summary>
    /// Прменяет значение параметра к окружению
    /// </summary>
    public abstract void Apply();

    /// <summary>
    /// Увеличить параметр
    /// </summary>
    public abstract void Increase();

    /// <summary>
    /// Уменьшить параметр
    /// </summary>
    public abstract void Decrease();

    protected void UpdateValue()
    {
        OnValueChange();
    }

    protected virtual void DoDispose()
    {
        // overload it!
    }

    /// <summary>
    /// Освобождает ресурсы, если они были выделены классом
    /// </summary>
    public void Dispose()
    {
        // Guards DoDispose so repeated Dispose calls run it once.
        if (!disposed)
        {
            DoDispose();
            disposed = true;
        }
    }
}

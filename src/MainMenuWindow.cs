using System;
using UnityEngine;

/// <summary>
/// Base for menu windows that start hidden and toggle with Open and Close.
/// </summary>
public abstract class MainMenuWindow : MonoBehaviour
{
    private bool isInit;
    public bool IsOpen { get; private set; }

    public event Action Closed = delegate {};
    public event Action Opened = delegate {};

    protected abstract void Init();

    void Start()
    {
        if (!isInit)
        {
            Init();
            isInit = true;
        }
        // A window not yet opened hides itself on its first Start, even one that was active in the scene.
        if (!IsOpen)
        {
            gameObject.SetActive(false);
        }
    }

    public void Switch()
    {
        if(IsOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public virtual void Open()
    {
        if(IsOpen)
        {
            return;
        }
        // Open can come before Start, so initialisation happens here; isInit is set, so Start
        // does not call Init again.
        if(!isInit)
        {
            Init();
            isInit = true;
        }
        gameObject.SetActive(true);
        IsOpen = true;
        Opened();
    }

    public virtual void Close()
    {
        if(!IsOpen)
        {
            return;
        }
        gameObject.SetActive(false);
        IsOpen = false;
        Closed();
    }
}

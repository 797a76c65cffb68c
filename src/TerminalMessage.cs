/*
 * Message terminal whose uses either open a note window or loop speech bubbles, chosen by
 * MessageType. For a window, the text is the first message of the current state and the title is
 * the popup text. Performing Active on the authority also runs the quest event from the base class
 * and each linked behaviour.
 */
using Transport;
using UnityEngine;

public class TerminalMessage : TerminalCustomQuestEvent, INoteTerminal
{
    [SerializeField]
    [Header("this")]
    UsableBehaviour[] behaviours;

    [SerializeField]
    public MessageType m_Type;

    public string TextWindow
    {
        get
        {
            // Only window-type terminals expose text. Index 0 is filled by Start's message
            // normalization.
            if(m_Type != MessageType.Window) return string.Empty;
            switch (State)
            {
                case TerminalState.Broken:
                    return m_Broken[0];
                case TerminalState.Error:
                    return m_Error[0];
                case TerminalState.NonActive:
                    return m_NonActive[0];
                case TerminalState.Active:
                    return dmz[0];
            }
            return string.Empty;
        }
    }

    public string TitleWindow
    {
        get
        {
            return Popup;
        }
    }

    /// <summary>
    /// Runs after the base quest event; every linked behaviour is performed with the same sender.
    /// </summary>
    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);

        foreach (var item in behaviours)
        {
            item.Perform(sender);
        }
    }

    protected override void VisualPerformActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformActive(sender);

        // Window type opens the note window for the sender; Bubble type loops the Active-state
        // (dmz) messages.
        switch (m_Type)
        {
            case MessageType.Window:
                {
                    SendCommand(new OpenWindowCmd
                    {
                        Receiver = sender,
                        WindowOwner = this.UID,
                        WindowType = BrandNewUI.WindowType.ComputerNote
                    });

                    break;
                }
            default:
                {
                    LoopBubbles(dmz);
                    break;
                }
        }
    }

    /// <summary>
    /// Same choice as the Active case, but bubbles come from m_Broken.
    /// </summary>
    protected override void VisualPerformBroken(KeyValueStorage.UID sender)
    {
        base.VisualPerformBroken(sender);

        switch (m_Type)
        {
            case MessageType.Window:
                {
                    SendCommand(new OpenWindowCmd
                    {
                        Receiver = sender,
                        WindowOwner = this.UID,
                        WindowType = BrandNewUI.WindowType.ComputerNote
                    });

                    break;
                }
            default:
                {
                    LoopBubbles(m_Broken);
                    break;
                }
        }
    }

    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);

        switch (m_Type)
        {
            case MessageType.Window:
                {
                    SendCommand(new OpenWindowCmd
                    {
                        Receiver = sender,
                        WindowOwner = this.UID,
                        WindowType = BrandNewUI.WindowType.ComputerNote
                    });

                    break;
                }
            default:
                {
                    LoopBubbles(m_Error);
                    break;
                }
        }
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);

        switch (m_Type)
        {
            case MessageType.Window:
                {
                    SendCommand(new OpenWindowCmd
                    {
                        Receiver = sender,
                        WindowOwner = this.UID,
                        WindowType = BrandNewUI.WindowType.ComputerNote
                    });

                    break;
                }
            default:
                {
                    LoopBubbles(m_NonActive);
                    break;
                }
        }
    }

    public enum MessageType
    {
        Window,
        Bubble
    }
}

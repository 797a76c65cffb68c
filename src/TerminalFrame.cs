/*
 * A picture-frame terminal. Using it opens a frame window owned by this terminal for the player.
 * The title and photo come from the inspector and are exposed read-only.
 */
using Transport;
using UnityEngine;

public class TerminalFrame : Terminal
{
    [SerializeField]
    string title = "";

    [SerializeField]
    Sprite m_Photo;

    public string Title
    {
        get
        {
            return title;
        }
    }

    public Sprite Photo
    {
        get
        {
            return m_Photo;
        }
    }

    /// <summary>
    /// Replaces the base use entirely: no local block and no perform RPC, only the window command
    /// when CanBeUsedBy passes.
    /// </summary>
    public override bool Use(Player sender)
    {
        if (CanBeUsedBy(sender))
        {
            sender.SendCommand<Transport.OpenWindowCmd>(new Transport.OpenWindowCmd
            {
                WindowOwner = UID,
                WindowType = BrandNewUI.WindowType.FrameTerminal
            });
            return true;
        }
        return false;
    }
}

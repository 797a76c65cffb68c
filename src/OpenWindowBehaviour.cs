/*
 * Usable object that looks up the using player by sender UID and sends that player's Windows an
 * OpenWindowCmd for the configured window type, naming this object as the owner.
 */
using BrandNewUI;
using KeyValueStorage;
using NetObjects;
using UnityEngine;

public class OpenWindowBehaviour : UsableBehaviour {
    [SerializeField] private WindowType m_WindowType = WindowType.None;

    public WindowType WindowType {
        get { return m_WindowType; }
    }

    public override void Perform(UID sender) {
        base.Perform(sender);

        var player = Locator.ObjectCreator.Get<Player>(sender);
        if (player != null)
        {
            player.Windows.SendCommand<Transport.OpenWindowCmd>(new Transport.OpenWindowCmd { WindowType = m_WindowType, WindowOwner = this.UID });
        }
    }
}

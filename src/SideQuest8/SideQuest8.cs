/*
 * LightController maps its off state to NonActive and its on state to Active. On the authority
 * side it broadcasts a dark-matter alert after the base handler runs: performing NonActive turns
 * the alert on, and performing Active turns it off. DarkMatterTimer is an abstract MonoBehaviour
 * with no members.
 */
using BrandNewUI;
using UnityEngine;

namespace SideQuest8
{
    public abstract class DarkMatterTimer : MonoBehaviour
    {
    }

    public class LightController : ActivatableTerminal
    {
        protected override TerminalState StateOFF
        {
            get { return TerminalState.NonActive; }
        }

        protected override TerminalState StateON
        {
            get { return TerminalState.Active; }
        }

        protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformNonActive(sender);
            Broadcast(new Transport.DarkMatterAlertCmd { On = true });
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            Broadcast(new Transport.DarkMatterAlertCmd { On = false });
        }
    }
}

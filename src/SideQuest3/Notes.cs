/*
 * A quest terminal that opens a note window. When its active state is shown for a sender, it plays
 * a paper sound and sends that sender an open-window command of type Note. The window's text comes
 * from m_MessageID and its title from Popup.
 */
using BrandNewUI;
using UnityEngine;

namespace SideQuest3
{
    public class Notes : TerminalCustomQuestEvent, INoteTerminal
    {
        [Header("This terminal")]
        [SerializeField] private string m_MessageID;

        public string TextWindow { get { return m_MessageID; } }
        public string TitleWindow { get { return Popup; } }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);

            Sound.CmdPlay("Paper", 10, true);
            SendCommand(new Transport.OpenWindowCmd
            {
                Receiver = (uint)sender,
                WindowOwner = UID,
                WindowType = WindowType.Note
            });
        }
    }
}

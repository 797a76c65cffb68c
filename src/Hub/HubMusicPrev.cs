/*
 * A button terminal that, when performed as Active, plays a press sound and sends Previous to the
 * linked music player, which raises its clip index.
 */
using UnityEngine;

namespace Hub
{
    public class HubMusicPrev : Terminal
    {
        [SerializeField, Header("This")]
        private HubMusicPlay playButton;

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            Sound.CmdPlay("ButtonPress", 10f, true, false);
            playButton.SendButtonCmd(HubMusicButton.Previous);
        }
    }
}

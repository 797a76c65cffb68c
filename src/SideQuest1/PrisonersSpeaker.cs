/*
 * A terminal that starts cycling through its dmz dialog lines in Start. Each line is shown as a
 * looping bubble and, when the local player has a subtitles area, as a subtitle for m_LifeTime
 * seconds. The Error state ends the talk: the visual error handler stops every coroutine, and the
 * loop also checks the state before each pass.
 */
using System.Collections;
using Transport;
using UnityEngine;

namespace SideQuest1
{
    public class PrisonersSpeaker: Terminal
    {
        private AudioSource m_Audio;
        
        protected override void Start()
        {
            base.Start();
            StartCoroutine(Speaking());
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            if (m_Audio != null)
            {
                m_Audio.loop = false;
                m_Audio.Stop();
            }
            StopAllCoroutines();
        }

        private IEnumerator Speaking()
        {
            while (true)
            {
                // Checked only at the start of each full pass over dmz, not between lines.
                if(State == TerminalState.Error)
                    yield break;
                
                for (int i = 0; i < dmz.Length; i++)
                {
                    LoopBubbles(new []{dmz[i]});
                    if(SubtitlesArea.LocalPlayer != null)
                    {
                        SubtitlesArea.LocalPlayer.SendCommand(new ShowSubtitlesCmd()
                        {
                            Name = "Dialog:S1Prisoners:Speaker",
                            Text = dmz[i],
                            Time = m_LifeTime
                        });
                    }
                    yield return new WaitForSeconds(m_LifeTime);
                }
            }
        }
    }
}

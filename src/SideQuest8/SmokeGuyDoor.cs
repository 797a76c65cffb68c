/*
 * Opens a door by animation: the handler sets the Open trigger and plays the door sound through a
 * Sound component added at Start.
 */
using Transport;
using UnityEngine;

namespace SideQuest8
{
    public class SmokeGuyDoor : MonoBehaviour
    {
        private Animator m_Animator;
        private Sound m_Sound;

        private void Start()
        {
            m_Animator = GetComponent<Animator>();
            m_Sound = gameObject.AddComponent<Sound>();
        }

        private void TerminalDoorSpecial_OnStopSpeak(float p_TimeInSec)
        {
            m_Animator.SetTrigger("Open");
            m_Sound.CmdPlay("doubledoorOpen", 20f, true);
        }
    }
}

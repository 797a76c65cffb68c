/*
 * Plays bunker alarm audio for local Laura RPCs. An emergency RPC starts a coroutine that replays
 * "one_signal" every 5 seconds. A deactivate RPC stops all coroutines and plays "LauraEnding"
 * once.
 */
using System.Collections;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class LauraBunkerSound : MonoBehaviour
    {

        private AudioSource m_Sound;
        private void OnEnable()
        {
            // Subscriptions follow the enabled state; OnDisable removes the same two handlers.
            Broadcaster.LocalSubscribeRpc<LauraEmergencyRpc>(ReceiveLauraEmergencyRpc);
            Broadcaster.LocalSubscribeRpc<LauraDeactivateRpc>(ReceiveLauraDeactivateRpc);
        }


        private void OnDisable()
        {
            Broadcaster.LocalUnsubscribeRpc<LauraEmergencyRpc>(ReceiveLauraEmergencyRpc);
            Broadcaster.LocalUnsubscribeRpc<LauraDeactivateRpc>(ReceiveLauraDeactivateRpc);
        }

        private void Start()
        {
            m_Sound = GetComponent<AudioSource>();

        }

        private void ReceiveLauraEmergencyRpc(RpcMsgBase a)
        {
            m_Sound.loop = false;
            m_Sound.clip = AudioSystem.GetInstance().Clip("one_signal");
            StartCoroutine(Singnaling());

        }

        private void ReceiveLauraDeactivateRpc(RpcMsgBase a)
        {
            // Stopping the loop first matters: otherwise the coroutine would keep replaying the
            // new clip every 5 seconds.
            StopAllCoroutines();
            m_Sound.loop = false;
            m_Sound.clip = AudioSystem.GetInstance().Clip("LauraEnding");
            m_Sound.PlayWithLog();
        }

        private IEnumerator Singnaling()
        {
            while (true)
            {
                m_Sound.PlayWithLog();
                yield return new WaitForSeconds(5);
            }
        }
    }
}

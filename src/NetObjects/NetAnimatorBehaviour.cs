using Transport;
using UnityEngine;

namespace NetObjects
{
    /// <summary>
    /// Sets and resets the triggers of the object's Animator on every copy of the object: the
    /// change is made locally and, on the authority, sent to the other copies as a raw rpc
    /// carrying the trigger's name.
    /// </summary>
    public class NetAnimatorBehaviour : NetBehaviourWithoutData
    {
        private Animator m_Animator;

        /// <summary>
        /// The custom animator if one is set, otherwise the first Animator on the object or its
        /// children, inactive ones too: objects are initialized before their hierarchy is active.
        /// </summary>
        public Animator Animator
        {
            get { return m_Animator != null ? m_Animator : (m_Animator = GetComponentInChildren<Animator>(true)); }
        }

        public void SetCustomAnimator(Animator animator)
        {
            m_Animator = animator;
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            Identity.RegisterRawRPCHanlder((short)CustomMsgType.AnimationTriggerUpdate, data => Animator.SetTrigger(ReadTrigger(data)));
            Identity.RegisterRawRPCHanlder((short)CustomMsgType.AnimationResetTriggerUpdate, data => Animator.ResetTrigger(ReadTrigger(data)));
        }

        public void SetTrigger(string trigger)
        {
            Animator.SetTrigger(trigger);
            SendTrigger(CustomMsgType.AnimationTriggerUpdate, trigger);
        }

        public void ResetTrigger(string trigger)
        {
            Animator.ResetTrigger(trigger);
            SendTrigger(CustomMsgType.AnimationResetTriggerUpdate, trigger);
        }

        /// <summary>
        /// Only the authority sends; the other copies change their own Animator only.
        /// </summary>
        private void SendTrigger(CustomMsgType msgType, string trigger)
        {
            if (!HasAuthority)
                return;

            var writer = new NetworkWriter();
            writer.Write(trigger);
            SendRawRpc((short)msgType, writer.ToArray(), false, Channel.ReliableSequenced);
        }

        private static string ReadTrigger(byte[] data)
        {
            return new NetworkReader(data).ReadString();
        }
    }
}

/*
 * Gives a NetIdentity a serialized 16-bit sub id, unique among the ids its parent
 * NetSubIdentityManager reports, and checks it in the editor.
 */
using System;
using System.Linq;
using UnityEngine;

namespace NetObjects
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(NetIdentity))]
    public class NetSubIdentityId : NetBehaviourWithoutData
    {
        [HideInInspector]
        [SerializeField]
        private ushort m_SubId;

        public ushort SubId
        {
            get
            {
                return m_SubId;
            }
        }

        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so ids fall in 1..65534 and never
        /// 0. The loop redraws until the id is not in the manager's list.
        /// </summary>
        private void Reset()
        {
            var exists = GetComponentInParent<NetSubIdentityManager>().SubIdentites.ToList();
            m_SubId = (ushort)UnityEngine.Random.Range(1, ushort.MaxValue);

            while (exists.Contains(m_SubId))
            {
                m_SubId = (ushort)UnityEngine.Random.Range(1, ushort.MaxValue);
            }
        }

        private void OnValidate()
        {
            if (m_SubId == 0)
            {
                UnityEngine.Debug.LogError("Please generate a random sub id for " + this.gameObject.name, this);
                return;
            }

            var manager = GetComponentInParent<NetSubIdentityManager>();
            if (manager == null)
            {
                return;
            }

            // Counts this id among the manager's ids; a count above one means another sub-identity
            // uses it too.
            if (manager.SubIdentites.Where(s => s == m_SubId).ToList().Count > 1)
            {
                UnityEngine.Debug.LogError("Duplicated sub id for " + this.gameObject.name + "; SubID:" + m_SubId, this);
                return;
            }
        }

        public override string DebugInfo { get { return base.DebugInfo + "\nSubId: " + SubId; } }
    }
}

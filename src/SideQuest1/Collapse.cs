/*
 * Runs a collapsible structure. Destroy reveals hidden debris renderers, fires the animator's
 * Destroy trigger, drops the object after a delay and raises OnDestroy for listeners such as
 * CollapseObserver. Where this object has authority, it also puts the linked TerminalController
 * into Error and stores a timestamp in the synced CollapseData. OnUpdate checks that timestamp to
 * remove the network object and the solid mesh about five seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NetObjects;
using UnityEngine;

namespace SideQuest1
{
    public class Collapse : NetBehaviour<CollapseData>
    {
        [SerializeField]
        private TerminalController m_TerminalController;
        [SerializeField]
        private Renderer m_CollapseSolid;

        /// <summary>
        /// Child renderers collected in Awake; they stay hidden until Destroy shows them.
        /// </summary>
        private List<Renderer> m_CollapseParts;
        private NetAnimatorBehaviour m_Animator;

        /// <summary>
        /// Raised from Action on each peer that calls Destroy; it starts with an empty handler, so
        /// it can be invoked without a null check.
        /// </summary>
        public event Action OnDestroy = () => { };
        protected override void Awake()
        {
            base.Awake();
            m_CollapseParts = new List<Renderer>();
            // Scans every child except the last one; children without a Renderer are skipped.
            for (int i = 0; i < transform.childCount - 1; i++)
            {
                if ((bool) transform.GetChild(i).GetComponent<Renderer>())
                {
                    m_CollapseParts.Add(transform.GetChild(i).GetComponent<Renderer>());
                }
            }
            
            foreach (var part in m_CollapseParts)
            {
                part.enabled = false;
            }

            m_Animator = GetComponent<NetAnimatorBehaviour>();
        }

        public void Destroy()
        {
            foreach (var part in m_CollapseParts)
            {
                part.enabled = true;
            }
            // The visual steps run on every peer that calls Destroy, while the terminal shutdown
            // and the timeout below happen only where this object has authority.
            Action();
            
            if (this.HasAuthority)
            {
                m_TerminalController.Deactivate(UID);
                Data.Timeout = StartTimeout();
            }
        }

        public override void OnUpdate()
        {
            if (AuthCheckTimeout(ref Data.Timeout, 5))
            {
                Remove();
                // The Dying coroutine also destroys the solid, so this null check lets whichever
                // of the two runs second skip it.
                if (m_CollapseSolid != null)
                    Destroy(m_CollapseSolid.gameObject);
            }
        }

        private void Action()
        {
            m_Animator.SetTrigger("Destroy");
            GetComponent<BoxCollider>().enabled = false;
            StartCoroutine(Dying());	//запуск корутины для падения элемента

            OnDestroy();
        }
        
        private IEnumerator Dying()
        {
            float l_FallTime = 2;
            float delay = 3;
            yield return new WaitForSeconds(delay);
            float l_End = Time.time + l_FallTime;
            while (Time.time < l_End)	//последовательное смещение элемента к низу за 2 секунды
            {
                transform.Translate(Vector3.down * Time.deltaTime);
                yield return null;
            }
            //when fallen, destroying
            if (m_CollapseSolid != null)
                Destroy(m_CollapseSolid.gameObject);
            yield return null;
        }
    }
}

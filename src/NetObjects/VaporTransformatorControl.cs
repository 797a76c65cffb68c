/*
 * Usable control that, when performed on the authority, asks m_Transformator to discharge, which
 * it ignores unless inactive, and plays m_InteractSound; it also supplies a fixed hint text at its
 * own transform.
 */
using System;
using KeyValueStorage;
using UnityEngine;


namespace NetObjects
{
    [RequireComponent(typeof(Sound))]
    public class VaporTransformatorControl : UsableCmd, ISimpleHintOwner
    {
        [SerializeField] private VaporTransformator m_Transformator;
        
        [SerializeField] private string m_InteractSound;

        private Sound m_Sound;
        /// <summary>
        /// Fetched on first use and cached; RequireComponent keeps a Sound present.
        /// </summary>
        protected Sound Sound => m_Sound != null ? m_Sound : m_Sound = GetComponent<Sound>();
        
        public string HintText => "ACTIVATE TRANSFORMATORS";
        public Vector3 HintOffset => Vector3.zero;
        public Transform HintTransform => transform;
        public event Action HintChanged;

        public override void AuthPerform(UID sender)
        {
            base.AuthPerform(sender);
            m_Transformator.CmdDischarge();
            Sound.CmdPlay(m_InteractSound, 10, true);
        }
    }
}

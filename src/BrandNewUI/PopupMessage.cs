/*
 * Shows one text message and calls back its owner once the given lifetime has passed. Destroying
 * the message is left to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI {
    /// <summary>
    /// A class for showing <see cref="PopupMessage"/>. Controls lifeTime of it.
    /// </summary>
    public class PopupMessage : MonoBehaviour {
        [SerializeField]
        private Text m_MessageText;

        private Action OnLifeTimeEnd;

        private float m_LifeTime;
        private float m_CreationTime;

        public void Init(string text, float lifeTime, Action onLifeTimeEnd) {
            m_MessageText.text = text;
            m_LifeTime = lifeTime;
            m_CreationTime = Time.time;
            OnLifeTimeEnd = onLifeTimeEnd;
        }

        void Update () {
            // The callback fires on every frame after expiry until the object is destroyed or
            // disabled, so the callback must remove this message.
            if (Time.time >= (m_CreationTime + m_LifeTime)) {
                OnLifeTimeEnd();
            }
        }
    }
}

/*
 * Shows one subtitle line at a time from the player's SubtitlesShowed event and hides it after the
 * given time. A name, when given, is prefixed in m_NameColor with rich-text color tags. Each new
 * call replaces the text and restarts the countdown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class SubtitlesController : PlayerUIBehaviour
    {
        [SerializeField] GameObject m_ContentRoot;
        [SerializeField] private Color m_NameColor;
        [SerializeField] private Text m_MainText;

        private float m_TimeLeft;

        public void ShowSubtitles(string name, string text, float timeToShow)
        {
            if (name != null)
            {
                m_MainText.text = "<color=#" + m_NameColor.ToStringRGBA() + ">" + name.T() + ":" + "</color>" + "   " + text.T();
            }
            else
            {
                m_MainText.text = text.T();
            }

            // The countdown uses scaled delta time, so timeToShow 3 keeps the line up for about
            // three seconds of game time; the line hides once the value drops below zero.
            m_TimeLeft = timeToShow;

            m_ContentRoot.SetActive(true);
            enabled = true;
        }

        protected override void OnUpdate()
        {
            m_TimeLeft -= Time.deltaTime;

            if (m_TimeLeft < 0)
            {
                m_MainText.text = "";
                m_ContentRoot.SetActive(false);
                enabled = false;
            }
        }

        private void Awake()
        {   
            m_ContentRoot.SetActive(false);
        }

        protected override void OnInit()
        {
            Player.SubtitlesShowed += ShowSubtitles;
        }

        protected override void OnUninit()
        {
            Player.SubtitlesShowed -= ShowSubtitles;
        }
    }
}

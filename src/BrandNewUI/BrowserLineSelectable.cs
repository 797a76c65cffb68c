/*
 * Restyles a selectable row when focus moves. On select, every text in m_Texts takes the selected
 * color and the optional pass icon takes its selected sprite; on deselect, both go back to the
 * default color and sprite. In both cases the base outline handling runs first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class BrowserLineSelectable : OutlineSelectable
    {
        [SerializeField, Header("References")]
        private Text[] m_Texts;
        [SerializeField]
        private Image m_PassIcon;

        [SerializeField, Header("Data")]
        private Sprite m_DefaultPassSprite;
        [SerializeField]
        private Sprite m_SelectedPassSprite;

        [SerializeField]
        private Color m_DefaultColor;
        [SerializeField]
        private Color m_SelectedColor;

        public override void OnSelect()
        {
            base.OnSelect();

            foreach (var text in m_Texts)
            {
                text.color = m_SelectedColor;
            }

            // The pass icon is optional; rows without one only recolor their texts.
            if (m_PassIcon != null)
            {
                m_PassIcon.sprite = m_SelectedPassSprite;
            }
        }

        public override void OnDeselect()
        {
            base.OnDeselect();

            foreach (var text in m_Texts)
            {
                text.color = m_DefaultColor;
            }

            if (m_PassIcon != null)
            {
                m_PassIcon.sprite = m_DefaultPassSprite;
            }
        }
    }
}

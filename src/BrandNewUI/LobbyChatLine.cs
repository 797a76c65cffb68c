/*
 * Formats one lobby chat row: a player message puts the name in m_PlayerColor through a rich-text
 * color tag and shows the message in white, and an info message shows plain text in m_InfoColor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class LobbyChatLine : MonoBehaviour
    {
        [SerializeField] Text m_MainText;
        [SerializeField] Color m_PlayerColor;
        [SerializeField] Color m_InfoColor;

        public void ShowAsPlayerMessage(string username, string message)
        {
            m_MainText.color = Color.white;
            m_MainText.text = string.Format("<color=#{0}>{1}: </color>{2}", m_PlayerColor.ToStringRGBA(), username, message);
        }

        public void ShowAsInfoMessage(string message)
        {
            m_MainText.text = message;
            m_MainText.color = m_InfoColor;
        }
    }
}

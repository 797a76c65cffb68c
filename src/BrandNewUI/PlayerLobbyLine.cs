/*
 * Shows one row of the lobby player list: SetPlayer binds it to a member with a name, a ready mark
 * and an optional kick button, or SetEmpty blanks it as a placeholder. The kick button raises
 * PlayerKicked with the bound member.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class PlayerLobbyLine : MonoBehaviour
    {
        [SerializeField, Header("Data")] Sprite m_ReadyMarkSprite;
        [SerializeField] Sprite m_NotReadyMarkSprite;

        [SerializeField, Header("References")] Text m_PlayerName;
        [SerializeField] Image m_ReadyMark;
        [SerializeField] Image m_Background;
        [SerializeField] CustomSelectable m_KickButton;

        SteamLobby.LobbyMember m_Member;
        public event Action<SteamLobby.LobbyMember> PlayerKicked = (a) => { };

        public void SetPlayer(SteamLobby.LobbyMember player, bool kickAvailable)
        {
            m_Member = player;
            m_PlayerName.text = player.Name;
            m_ReadyMark.sprite = player.IsReady ? m_ReadyMarkSprite : m_NotReadyMarkSprite;

            m_KickButton.gameObject.SetActive(kickAvailable);
        }

        public void SetEmpty()
        {
            m_PlayerName.gameObject.SetActive(false);
            m_ReadyMark.gameObject.SetActive(false);
            m_KickButton.gameObject.SetActive(false);

            // Empty rows get a half-transparent white background, and SetPlayer never resets it.
            var bkColor = Color.white;
            bkColor.a = 0.5f;
            m_Background.color = bkColor;
        }

        private void OnEnable()
        {
            m_KickButton.Submited += OnKickSubmited;
        }

        private void OnDisable()
        {
            m_KickButton.Submited -= OnKickSubmited;
        }

        private void OnKickSubmited(CustomSelectable a)
        {
            // Placeholder rows keep a default member, so a kick from one of them raises nothing.
            if (m_Member.Equals(default(SteamLobby.LobbyMember))) return;

            PlayerKicked(m_Member);
        }

    }
}

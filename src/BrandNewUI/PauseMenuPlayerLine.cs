/*
 * Fills one row of the pause menu player list from a PlayerInfo. SetPlayer writes the shortened
 * nickname, the survived-day text, the character icon and the host marker. It also creates the
 * PeriodicUpdater that OnUpdate ticks to refresh the ping text, so SetPlayer has to run before the
 * first OnUpdate. The local player's DaysSurvivedChanged event, subscribed in OnInit, rewrites the
 * day text later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	/// <summary>
	/// Inner pause menu player list line representation
	/// </summary>
    // ReSharper disable once PartialTypeWithSinglePart
    // ReSharper disable once CheckNamespace
    // ReSharper disable once RedundantExtendsListEntry
    public class PauseMenuPlayerLine : PlayerUIBehaviour 
	{
		/// <summary>
		/// Longest nickname shown in full. With the default of 20, a 25-character nickname becomes
		/// its first 20 characters plus "...", 23 characters in all.
		/// </summary>
		[SerializeField, Range(1, 32)]
		private int m_FitNicknameSize = 20;

        /// <summary>
        /// Player color scheme storage to demonstrate with colors
        /// </summary>
        [SerializeField, Header("Data")]
        private PlayerColorStorage m_PlayerColors = null;
		[SerializeField]
		private Color m_OddLineColor = Color.clear;
		[SerializeField]
		private Color m_EvenLineColor = Color.clear;

		[SerializeField, Header("References")]
		private Image m_Background = null;
		[SerializeField]
		private Image m_PlayerIcon = null;
		[SerializeField]
		private Text m_PlayerNickname = null;
		[SerializeField]
		private Image m_HostIcon = null;
		[SerializeField]
		private Text m_DaysCountText = null;
		[SerializeField]
		private Text m_PingText = null;
		[SerializeField] 
		private Image m_SettingsIcon = null;
		[SerializeField]
		private OutlineSelectable m_Selectable = null;
		
		/// <summary>
		/// Created anew by each SetPlayer call, so rebinding a line replaces the previous ping
		/// schedule.
		/// </summary>
		private PeriodicUpdater m_Updater;

        /// <summary>
        /// Outline handler
        /// </summary>
		public OutlineSelectable Selectable => m_Selectable;

        /// <summary>
        /// Player entry binded to this line
        /// </summary>
        public PlayerInfo PlayerInfo { get; private set; }

        /// <summary>
        /// Player icon which conrols content of this icon
        /// </summary>
        public Image SettingsIcon => m_SettingsIcon;

        /// <summary>
        /// Set visual content with the player entry info
        /// </summary>
        /// <param name="info">Player info</param>
        public void SetPlayer(PlayerInfo info)
        {
            PlayerInfo = info;
            
            var nickname = PlayerInfo.PlayerId.ToNickname();

            if (nickname.Length > (m_FitNicknameSize))
            {
                m_PlayerNickname.text = nickname.Substring(0, m_FitNicknameSize) + "...";
            }
            else
            {
                m_PlayerNickname.text = nickname;
            }
            
            m_DaysCountText.text = $"{"Interface:deathdayscount".T()} {Locator.DayNightControl.GetSurvivedDays(PlayerInfo.PlayerUID)}";

            m_PlayerIcon.sprite = m_PlayerColors.GetIcon(PlayerInfo.PlayerCharacter);

            m_HostIcon.gameObject.SetActive(PlayerInfo.IsHost);

            // The direct UpdatePing call fills the ping text at once, whenever the updater first
            // calls it.
            m_Updater = new PeriodicUpdater(UpdatePing, 5f);
            UpdatePing();
		}

        private void OnDaysSurvivedChanged(int days)
        {
            // The event can arrive before SetPlayer has bound a player, and there is nothing to
            // show then.
            if (PlayerInfo == null)
            {
                return;
            }
            // On the local player's own line the event's value is used; any other player's count
            // is read from DayNightControl.
            m_DaysCountText.text = $"{"Interface:Day".T()} {(PlayerInfo.PlayerUID == Player.UID ? days : Locator.DayNightControl.GetSurvivedDays(PlayerInfo.PlayerUID))}";
        }

        private void UpdatePing()
        {
            var ping = Locator.ObjectCreator.DirectorReplica.Pings.FirstOrDefault(kvp => kvp.Key == PlayerInfo.ClientId);
            // FirstOrDefault returns a default pair when the client has no ping entry; that case
            // shows 0.999, i.e. 999 ms.
            var timing = (ping.Equals(default(KeyValuePair<Transport.ClientId, float>)) ? 0.999f : ping.Value);
            // Converts seconds to whole milliseconds by truncation, so 0.0426 becomes 42.
            m_PingText.text = ((int)(timing * 1000f)).ToString() + "Simple:PingMS".T();
        }

        protected override void OnInit()
        {
	        Player.DaysSurvivedChanged += OnDaysSurvivedChanged;
        }

		protected override void OnUninit()
		{
			Player.DaysSurvivedChanged -= OnDaysSurvivedChanged;
		}

		protected override void OnUpdate()
		{
			m_Updater.Update();
		}

		private void OnDisable()
		{
			Player.DaysSurvivedChanged -= OnDaysSurvivedChanged;
		}
	}
}

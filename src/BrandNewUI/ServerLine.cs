/*
 * Displays one server entry from a match snapshot: name, host, player count, friendly-fire state
 * and a lock image when the match has a password.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	[RequireComponent(typeof(BrowserLineSelectable))]
	[DisallowMultipleComponent]
	public class ServerLine : MonoBehaviour
	{
		private CustomSelectable m_Selectable;
		public CustomSelectable Selectable
		{
			// Fetched once on first access and cached.
			get { return m_Selectable == null ? m_Selectable = GetComponent<CustomSelectable>() : m_Selectable; }
		}
		[SerializeField]
		private Text m_ServerNameText;
		[SerializeField]
		private Text m_HostNameText;
		[SerializeField]
		private Text m_PlayersCountText;
		[SerializeField]
		private Text m_FriendlyFireText;
		[SerializeField]
		private Image m_ServerPasswordImage;

		public Transport.IMatchInfoSnapshot MatchInfo { get; private set; }

		public void Init(Transport.IMatchInfoSnapshot matchInfo)
		{
			MatchInfo = matchInfo;

			m_ServerNameText.text = MatchInfo.Name;
			m_HostNameText.text = MatchInfo.HostName;
			// The maximum is fixed at 8, so 3 players shows as 3/8.
			m_PlayersCountText.text = MatchInfo.PlayersCount + "/8";
			m_FriendlyFireText.text = MatchInfo.FriendlyFire ? "Simple:On".T() : "Simple:Off".T();
			m_ServerPasswordImage.enabled = matchInfo.Password != string.Empty;
		}
	}
}

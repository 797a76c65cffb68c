using System;
using UnityEngine;

namespace BrandNewUI
{
	public abstract class ServerTab : MonoBehaviour
	{
		private Transport.IMatchInfoSnapshot m_Server;
		protected Transport.IMatchInfoSnapshot SelectedServer 
		{ 
			get { return m_Server; }
			set 
			{ 
				m_Server = value;
				ServerSelected(m_Server);
			}
		}

		protected MappingController MappingController;
		protected MainMenuManager MainMenuManager;

		public event Action<Transport.IMatchInfoSnapshot> ServerSelected = (a) => { };
		public event Action ServerSubmited = () => { };
		public abstract string Title { get; }

		protected void ServerWasSubmited()
		{
			ServerSubmited();
		}

		/// <summary>
		/// After a refresh rebuilds the lines, the line of the lobby that was picked before is
		/// focused again if a line had the focus, else picked again.
		/// </summary>
		protected void PickAgain(ServerLine line, Transport.SteamMatchInfoSnapshot picked, bool focused)
		{
			if (picked == null || (line.MatchInfo as Transport.SteamMatchInfoSnapshot)?.LobbyID != picked.LobbyID) return;
			if (focused) line.Selectable.Select(false, false);
			else SelectedServer = line.MatchInfo;
		}

		public virtual void Init(MappingController controller, MainMenuManager manager)
		{
			MappingController = controller;
			MainMenuManager = manager;
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}
	}
}

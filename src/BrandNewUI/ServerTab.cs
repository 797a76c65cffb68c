/*
 * Base class for a server-list tab: it stores the selected match and raises events that
 * ServerBrowser listens to.
 */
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
			// Raises ServerSelected on every assignment, including null or the same match.
			set 
			{ 
				m_Server = value;
				ServerSelected(m_Server);
			}
		}

		protected MappingController MappingController;
		protected MainMenuManager MainMenuManager;

		/// <summary>
		/// The empty default delegates let the events be raised with no subscribers attached.
		/// </summary>
		public event Action<Transport.IMatchInfoSnapshot> ServerSelected = (a) => { };
		public event Action ServerSubmited = () => { };
		public abstract string Title { get; }

		protected void ServerWasSubmited()
		{
			ServerSubmited();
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

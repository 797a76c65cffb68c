/*
 * Window set up by Init with player and UI context, then opened and closed with matching events.
 */
using System;
using UnityEngine;

namespace BrandNewUI
{
	public interface IWindow
	{
		Vector2 ItemInfoPosition { get; }

		bool Pizdec { get; }

		/// <summary>
		/// The lower-case name matches Unity's Component.gameObject, so a MonoBehaviour implementer
		/// satisfies it through that inherited property.
		/// </summary>
		GameObject gameObject { get; }

		event Action Opened;

		event Action Closed;

		void Init(Player player, MappingController mappingController, GameServiceLocator locator, PlayerUIRoot root);

		void Open();

		void Close();
	}
}

/*
 * Lets the player cancel a scrap terminal search from input. It watches the player's
 * BoolStartSearchingWithTerminal event. When the event reports this terminal's UID with true, it
 * registers a cancel set bound to Back and RightAction, and it unregisters the set on false.
 * Pressing either action unregisters the set and sends an interrupt command carrying the player's
 * UID.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace BrandNewUI
{
    [RequireComponent(typeof(ScrapSourceTerminal))]
    public class ScrapTerminalUIController : PlayerUIBehaviour 
	{
		private ScrapSourceTerminal m_ScrapSourceTerminal;
		private MappingSet m_cancelMappings;

		private ScrapSourceTerminal ScrapTerminal
		{
			get
			{
				if (m_ScrapSourceTerminal == null)
					return m_ScrapSourceTerminal = GetComponent<ScrapSourceTerminal>();
				else
					return m_ScrapSourceTerminal;
			}
		}

		private KeyValueStorage.UID TerminalUID => ScrapTerminal.UID;

		protected override void OnInit()
		{
			m_cancelMappings = new MappingSet(
				"PlayerBuildingUI_Build",
				new Dictionary<InputAction, Action<InputKeyActionType>>()
				{
					{InputAction.Back, InterruptSearchingState},
					{InputAction.RightAction, InterruptSearchingState},
				});

			Player.BoolStartSearchingWithTerminal += RegisterCancelMappings;
		}

		protected override void OnUninit()
		{
			Player.BoolStartSearchingWithTerminal -= RegisterCancelMappings;
		}

		protected override void OnUpdate()
		{

		}

		private void RegisterCancelMappings(bool register, KeyValueStorage.UID uid)
		{
			// Notifications for any other terminal UID are ignored, so only the matching terminal
			// registers its set.
			if (uid != TerminalUID)
				return;
			
			if (register)
			{
				MappingController.RegisterMapping(m_cancelMappings);
			}
			else
			{
				MappingController.UnregisterMapping(m_cancelMappings);
			}
		}

		private void InterruptSearchingState(InputKeyActionType type)
		{
			if(type != InputKeyActionType.Down)
				return;

			// Dropping the set first ends the cancel bindings right after one press, before any
			// false notification arrives.
			MappingController.UnregisterMapping(m_cancelMappings);

			if (ScrapTerminal != null)
			{
				ScrapTerminal.SendCommand<Transport.ScrapSourceInterruptSearchingCmd>(new Transport.ScrapSourceInterruptSearchingCmd
				{
					InterruptingPlayerUID = Player.UID
				});
			}
		}
	}
}

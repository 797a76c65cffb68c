/*
 * The transit station terminal, whose PowerOff or PowerOn state is set by a generator terminal.
 * When off, performing only shows a power-unavailable popup. When on, it sends the performing
 * player a command to open the transit system window, owned by this terminal. Entering or
 * refreshing PowerOn sets the active emission colour and puts the station name material into the
 * fourth material slot of the station mesh. PlayerSpawnPosition exposes the spawn transform's
 * world position to the transit system.
 */
using System.Collections.Generic;
using BrandNewUI;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace Hub
{
	public class StationTerminal : NewTerminal
	{
		private class PowerOff : NewTerminalState<StationTerminal>
		{
			public override string Id
			{
				get
				{
					return "PowerOff";
				}
			}

			public PowerOff(StationTerminal terminal) : base(terminal)
			{
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:PowerUnavailable");
			}
		}

		private class PowerOn : NewTerminalState<StationTerminal>
		{
			public override string Id
			{
				get
				{
					return "PowerOn";
				}
			}

			public PowerOn(StationTerminal terminal) : base(terminal)
			{
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.SendCommand(new OpenWindowCmd
				{
					Receiver = (uint)sender,
					WindowOwner = Terminal.UID,
					WindowType = WindowType.TransitSystem
				});
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_ACTIVE_COLOR);
				// sharedMaterials returns a copy of the array, so the slot is changed on the copy
				// and assigned back. The mesh needs at least four materials for index 3.
				Material[] sharedMaterials = Terminal.m_VokzalMesh.sharedMaterials;
				sharedMaterials[3] = Terminal.m_StationNameMaterial;
				Terminal.m_VokzalMesh.sharedMaterials = sharedMaterials;
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.MaterialColorChanger.SetEmissionColor(Terminal.TERMINAL_ACTIVE_COLOR);
				Material[] sharedMaterials = Terminal.m_VokzalMesh.sharedMaterials;
				sharedMaterials[3] = Terminal.m_StationNameMaterial;
				Terminal.m_VokzalMesh.sharedMaterials = sharedMaterials;
			}
		}

		[SerializeField]
		private TransitStation m_Station;

		[SerializeField]
		private Renderer m_VokzalMesh;

		[SerializeField]
		private Material m_StationNameMaterial;

		[SerializeField]
		private Transform m_PlayerSpawnPosition;

		private MaterialColorChanger m_MaterialColorChanger;

		public TransitStation Station
		{
			get
			{
				return m_Station;
			}
		}

		public Vector3 PlayerSpawnPosition
		{
			get
			{
				return m_PlayerSpawnPosition.position;
			}
		}

		private MaterialColorChanger MaterialColorChanger
		{
			get
			{
				// Fetched with GetComponent on first use and cached in the field afterwards.
				return m_MaterialColorChanger ?? (m_MaterialColorChanger = GetComponent<MaterialColorChanger>());
			}
		}

		public override string HintText
		{
			get
			{
				return "Dialog:S12HomeSweetHome:UseTransit";
			}
		}

		public INewTerminalState PowerOffState
		{
			get
			{
				return GetStateById("PowerOff");
			}
		}

		public INewTerminalState PowerOnState
		{
			get
			{
				return GetStateById("PowerOn");
			}
		}

		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				PowerOff powerOff = new PowerOff(this);
				PowerOn powerOn = new PowerOn(this);
				return new Dictionary<string, INewTerminalState>
				{
					{
						powerOff.Id,
						powerOff
					},
					{
						powerOn.Id,
						powerOn
					}
				};
			}
		}
	}
}

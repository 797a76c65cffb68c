/*
 * Explodable blockage terminal with Intact and Ruined states. CmdExplode asks for Ruined unless it
 * is already current. Entering Ruined on the authority notifies the M2BlockageDestroed quest
 * event, and on the visual side both VisualEnterState and UpdateVisualState hide the blockage
 * object.
 */
using System.Collections.Generic;
using KeyValueStorage;
using UnityEngine;

public class ParkingBlockage : NewTerminal, IExplosive
{
	[SerializeField]
	private GameObject m_Blockage;

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			Intact intactState = new Intact(this);
			Ruined ruinedState = new Ruined(this);

			Dictionary<string, INewTerminalState> statesCreator = new Dictionary<string, INewTerminalState>
			{
				{ intactState.Id, intactState },
				{ ruinedState.Id, ruinedState }
			};
			return statesCreator;
		}
	}

	public INewTerminalState IntactState
	{
		get
		{
			return GetStateById("Intact");
		}
	}

	public INewTerminalState RuinedState
	{
		get
		{
			return GetStateById("Ruined");
		}
	}

	public void CmdExplode()
	{
		// Repeated explosions stop here, so Ruined is not requested again and its quest event is
		// not re-sent through this path.
		if (State.IsEqual(RuinedState))
		{
			return;
		}
		CmdSetState(RuinedState);
	}

	#region States
	/// <summary>
	/// Starting state; it defines only its Id and has no enter or perform behaviour.
	/// </summary>
	private class Intact : NewTerminalState<ParkingBlockage>
	{
		public Intact(ParkingBlockage terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "Intact";
			}
		}
		
	}

	private class Ruined : NewTerminalState<ParkingBlockage>
	{
		public Ruined(ParkingBlockage terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "Ruined";
			}
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M2BlockageDestroed"));
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.m_Blockage.SetActive(false);
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.m_Blockage.SetActive(false);
		}
	}
	#endregion
}

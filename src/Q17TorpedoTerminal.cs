/*
 * Torpedo launcher whose firing sequence is timed against a timeline. The generator moves it from
 * PowerOff to EmptyTube. In EmptyTube, using it checks first for the SubmarineKey quest item and
 * then for the periscope's aim. It shows the popup for the first check that fails, and otherwise
 * starts ChargingAndShooting. That state stores a timeout value in the synced data and plays the
 * fill timeline. Once AuthCheckTimeout, given the timeline's duration, returns true, it switches
 * to ShotOut and ruins the cave blockade. ShotOut raises the next quest event and shows the
 * timeline's final frame.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.Playables;

public class Q17TorpedoTerminalData : NewTerminalData
{
	/// <summary>
	/// Starts at -1 and is set when charging begins; it is serialized, so the charging timer
	/// travels with the terminal's data.
	/// </summary>
	public float ChargingAndShootingTimeout = -1f;

	public override NetDataType DataType => NetDataType.Q17TorpedoTerminalData;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.Write(ChargingAndShootingTimeout);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		ChargingAndShootingTimeout = reader.ReadSingle();
	}
}
public class Q17TorpedoTerminal : NewTerminal<Q17TorpedoTerminalData>
{
	private class PowerOff : NewTerminalState<Q17TorpedoTerminal>
	{
		public PowerOff(Q17TorpedoTerminal terminal)
			: base(terminal)
		{
		}

		public override string Id => "PowerOff";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:PowerUnavailable");
		}
	}

	private class EmptyTube : NewTerminalState<Q17TorpedoTerminal>
	{
		public EmptyTube(Q17TorpedoTerminal terminal)
			: base(terminal)
		{
		}

		public override string Id => "EmptyTube";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			// The key is checked before the aim, so a player without the key gets NeedKey even
			// when the periscope is already aimed.
			if (!Terminal.Locator.QuestSystem.CheckQuestItem("SubmarineKey"))
			{
				Terminal.ShowPopupViaRpc("Dialog:S17Submarine:NeedKey");
			}
			else if (!Terminal.m_Periscope.AimIsCorrect)
			{
				Terminal.ShowPopupViaRpc("Dialog:S17Submarine:NeedAim");
			}
			else
			{
				Terminal.AuthSetState(Terminal.ChargingAndShootingState);
			}
		}
	}

	private class ChargingAndShooting : NewTerminalState<Q17TorpedoTerminal>
	{
		public ChargingAndShooting(Q17TorpedoTerminal terminal)
			: base(terminal)
		{
		}

		public override string Id => "ChargingAndShooting";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			// The value from StartTimeout is stored in Data and marked dirty, making the timer
			// part of the synced state.
			Terminal.Data.ChargingAndShootingTimeout = Terminal.StartTimeout();
			SetDirty("Charging");
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// The field is passed by ref so the check can update it, and the limit is the fill
			// timeline's duration, which ties the shot to the end of the animation. On success the
			// terminal moves to ShotOut before the blockade is set to Ruined.
			if (HasAuthority && Terminal.AuthCheckTimeout(ref Terminal.Data.ChargingAndShootingTimeout, (float)Terminal.m_FillTheTubeTimeline.duration))
			{
				Terminal.AuthSetState(Terminal.ShotOutState);
				Terminal.m_CaveBlockade.CmdSetState(Terminal.m_CaveBlockade.RuinedState);
			}
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.m_FillTheTubeTimeline.Play();
		}
	}

	private class ShotOut : NewTerminalState<Q17TorpedoTerminal>
	{
		public ShotOut(Q17TorpedoTerminal terminal)
			: base(terminal)
		{
		}

		public override string Id => "ShotOut";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S17FindWayToClearTheBlockage"));
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			// Starting the director at its own duration jumps to the last frame, so the filled
			// tube shows without replaying the fill.
			Terminal.m_FillTheTubeTimeline.initialTime = Terminal.m_FillTheTubeTimeline.duration;
			Terminal.m_FillTheTubeTimeline.Play();
		}
	}

	[SerializeField]
	private string m_HintText;

	[SerializeField]
	private Q17Periscope m_Periscope;

	[SerializeField]
	private Q17CaveBlockade m_CaveBlockade;

	[SerializeField]
	private PlayableDirector m_FillTheTubeTimeline;

	public override string HintText => m_HintText;

	public INewTerminalState PowerOffState => GetStateById("PowerOff");

	public INewTerminalState EmptyTubeState => GetStateById("EmptyTube");

	public INewTerminalState ChargingAndShootingState => GetStateById("ChargingAndShooting");

	public INewTerminalState ShotOutState => GetStateById("ShotOut");

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			INewTerminalState powerOff = new PowerOff(this);
			INewTerminalState emptyTube = new EmptyTube(this);
			INewTerminalState chargingAndShooting = new ChargingAndShooting(this);
			INewTerminalState shotOut = new ShotOut(this);
			return new Dictionary<string, INewTerminalState>
			{
				{
					powerOff.Id,
					powerOff
				},
				{
					emptyTube.Id,
					emptyTube
				},
				{
					chargingAndShooting.Id,
					chargingAndShooting
				},
				{
					shotOut.Id,
					shotOut
				}
			};
		}
	}
}

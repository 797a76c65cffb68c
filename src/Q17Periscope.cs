/*
 * Networked periscope whose head rotation lives in Q17PeriscopeData. CmdUpdatePeriscopeRotation
 * sends a rotation command. The handler registered in OnInit writes it into Data, marks the data
 * dirty and turns the head, and PostDeserialize applies incoming data to the head. Using the
 * periscope in PowerOff only shows a power-unavailable popup. In PowerOn it opens the periscope
 * window, and the authority moves to TargetLocked once AimIsCorrect holds. Q17TorpedoTerminal also
 * reads AimIsCorrect before firing.
 */
using System.Collections.Generic;
using BrandNewUI;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

public class Q17PeriscopeData : NewTerminalData
{
	public Quaternion PeriscopeRotation;

	public override NetDataType DataType => NetDataType.Q17PeriscopeData;

	/// <summary>
	/// The rotation is written after the base fields and Deserialize reads it back in the same
	/// order, so both must change together.
	/// </summary>
	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		writer.WriteQuaternionCompressed(PeriscopeRotation);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		PeriscopeRotation = reader.ReadQuaternionCompressed();
	}
}
public class Q17Periscope : NewTerminal<Q17PeriscopeData>
{
	private class PowerOff : NewTerminalState<Q17Periscope>
	{
		public PowerOff(Q17Periscope terminal)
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

	private class PowerOn : NewTerminalState<Q17Periscope>
	{
		public PowerOn(Q17Periscope terminal)
			: base(terminal)
		{
		}

		public override string Id => "PowerOn";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			Terminal.SendCommand(new OpenWindowCmd
			{
				Receiver = (uint)sender,
				WindowType = WindowType.Periscope,
				WindowOwner = Terminal.UID
			});
		}

		/// <summary>
		/// Polled every update but acted on only with authority, so only the authority switches to
		/// TargetLocked.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();
			if (HasAuthority && Terminal.AimIsCorrect)
			{
				Terminal.AuthSetState(Terminal.TargetLockedState);
			}
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.m_PeriscopeHead.rotation = Terminal.Data.PeriscopeRotation;
		}
	}

	private class TargetLocked : NewTerminalState<Q17Periscope>
	{
		public TargetLocked(Q17Periscope terminal)
			: base(terminal)
		{
		}

		public override string Id => "TargetLocked";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.Sound?.CmdPlay("minibeep", 10f, true);
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S17Periscoped"));
		}

		public override void VisualPerformState(UID sender)
		{
			base.VisualPerformState(sender);
			Terminal.ShowPopupLocal("PeriscopLockedPopup");
		}
	}

	[SerializeField]
	private string m_HintText;

	[SerializeField]
	private Transform m_PeriscopeHead;

	public Quaternion PeriscopeRotation => Data.PeriscopeRotation;

	public override string HintText => m_HintText;

	/// <summary>
	/// True when the yaw lies in the inclusive range 112 to 128 degrees. Because eulerAngles.y is
	/// in [0, 360), a yaw of 120 passes, 130 fails, and a rotation of -240 reads as 120 and passes.
	/// </summary>
	public bool AimIsCorrect
	{
		get
		{
			float y = PeriscopeRotation.eulerAngles.y;
			return y >= 112f && y <= 128f;
		}
	}

	public bool IsTargetLocked => State.IsEqual(TargetLockedState);

	public INewTerminalState PowerOffState => GetStateById("PowerOff");

	public INewTerminalState PowerOnState => GetStateById("PowerOn");

	public INewTerminalState TargetLockedState => GetStateById("TargetLocked");

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			INewTerminalState powerOff = new PowerOff(this);
			INewTerminalState powerOn = new PowerOn(this);
			INewTerminalState targetLocked = new TargetLocked(this);
			return new Dictionary<string, INewTerminalState>
			{
				{
					powerOff.Id,
					powerOff
				},
				{
					powerOn.Id,
					powerOn
				},
				{
					targetLocked.Id,
					targetLocked
				}
			};
		}
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		Identity.RegisterCommandHandler<Q17UpdatePeriscopeRotationCmd>(UpdateRotationHandler);
	}

	/// <summary>
	/// Seeds the synced rotation from the head's placed pose, so the data matches the scene before
	/// any rotation command arrives.
	/// </summary>
	public override void CreateInitialData()
	{
		base.CreateInitialData();
		Data.PeriscopeRotation = m_PeriscopeHead.rotation;
	}

	/// <summary>
	/// The head is turned from the value just stored in Data, so the authority shows exactly the
	/// rotation it marks dirty.
	/// </summary>
	private void UpdateRotationHandler(Q17UpdatePeriscopeRotationCmd cmd)
	{
		Data.PeriscopeRotation = cmd.Rotation;
		SetDirty("PeriscopeRotationUpdated");
		m_PeriscopeHead.rotation = PeriscopeRotation;
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		m_PeriscopeHead.rotation = PeriscopeRotation;
	}

	public void CmdUpdatePeriscopeRotation(Quaternion rotation)
	{
		this.SendCommand(new Q17UpdatePeriscopeRotationCmd
		{
			Rotation = rotation
		});
	}
}

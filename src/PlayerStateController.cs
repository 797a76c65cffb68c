/*
 * Keeps one networked state per player and runs it through a small state machine. The
 * authoritative side changes state only through AuthSetState, which exits the old state, stores
 * the new one in Data and marks it dirty. Every peer then runs visual hooks and per-frame updates
 * on whatever state Data holds. Remote peers reach the Auth methods through the command handlers
 * registered in OnInit. Each state serializes a leading code byte followed by its own fields, and
 * State.Create reads that byte back to build the matching subclass.
 */
using BrandNewUI;
using NetObjects;
using System;
using System.Linq;
using Transport;
using UnityEngine;
using NewNetMsg;

[RequireComponent(typeof(Player))]
public class PlayerStateController : NetBehaviour<PlayerStateControllerData>
{
	public enum StateCode : byte
	{
		Normal,
		Sleeping,
		MedicalBed,
		Building,
		NearDeath,
		Death,
		Tinkering,
		Periscope,
		Turret
	}

	/// <summary>
	/// Base for all player states: Auth hooks change gameplay on the authoritative side, Visual
	/// hooks change presentation, and Serialize/Create carry the state over the network and into
	/// storage.
	/// </summary>
	public abstract class State
	{
		protected bool IsInit { get; private set; }

		protected PlayerStateController SC { get; private set; }

		protected abstract StateCode Code { get; }

		public abstract string DebugInfo { get; }

		/// <summary>
		/// Only the first call binds the controller, so later calls with a different controller are
		/// ignored.
		/// </summary>
		public void Init(PlayerStateController stateController)
		{
			if (!IsInit)
			{
				SC = stateController;
				IsInit = true;
			}
		}

		public void AuthEnter()
		{
			OnAuthEnter();
		}

		public void AuthExit()
		{
			OnAuthExit();
		}

		protected virtual void OnAuthEnter()
		{
		}

		protected virtual void OnAuthExit()
		{
		}

		/// <summary>
		/// Visual hooks are skipped until Init has run, whereas AuthEnter and AuthExit have no such
		/// guard and use SC directly.
		/// </summary>
		public void VisualEnter()
		{
			if (IsInit)
			{
				OnVisualEnter();
			}
		}

		public void VisualExit()
		{
			if (IsInit)
			{
				OnVisualExit();
			}
		}

		protected virtual void OnVisualEnter()
		{
		}

		protected virtual void OnVisualExit()
		{
		}

		/// <summary>
		/// Returning true tells OnUpdate that the state's own fields changed and need a SetDirty.
		/// </summary>
		public virtual bool AuthUpdate()
		{
			return false;
		}

		public virtual void VisualUpdate()
		{
		}

		public virtual void FixedUpdate()
		{
		}

		/// <summary>
		/// Compares codes only, so a SleepingState and a BuildingState count as different even
		/// though one derives from the other; two nulls count as the same.
		/// </summary>
		public static bool Same(State a, State b)
		{
			return (a == null && b == null) || (a != null && b != null && a.Code == b.Code);
		}

		/// <summary>
		/// Reads the code byte written by Serialize, then lets the subclass constructor read its
		/// fields in the same order they were written; an unknown code logs an error and yields
		/// null.
		/// </summary>
		public static State Create(NetworkReader reader, KeyValueStorage.FormatVersion version)
		{
			StateCode stateCode = (StateCode)reader.ReadByte();
			switch (stateCode)
			{
			case StateCode.Normal:
				return new NormalState(reader);
			case StateCode.Sleeping:
				return new SleepingState(reader);
			case StateCode.MedicalBed:
				return new MedicalBedState(reader, version);
			case StateCode.Building:
				return new BuildingState(reader);
			case StateCode.NearDeath:
				return new NearDeathState(reader);
			case StateCode.Death:
				return new DeathState(reader);
			case StateCode.Tinkering:
				return new TinkeringState(reader);
			case StateCode.Periscope:
				return new PeriscopeState(reader);
			case StateCode.Turret:
				return new TurretState(reader);
			default:
				Debug.LogError("Unknown state code: " + stateCode);
				return null;
			}
		}

		/// <summary>
		/// Subclasses must call this first and then append their fields in exactly the order their
		/// reader constructor reads them.
		/// </summary>
		public virtual void Serialize(NetworkWriter writer)
		{
			writer.Write((byte)Code);
		}

		/// <summary>
		/// Throws NullReferenceException on a null state, because it reads Code directly.
		/// </summary>
		public static implicit operator StateCode(State s)
		{
			return s.Code;
		}

		public override string ToString()
		{
			return Code.ToString();
		}
	}

	public class NormalState : State
	{
		protected override StateCode Code => StateCode.Normal;

		public override string DebugInfo => "Normal";

		public NormalState()
		{
		}

		public NormalState(NetworkReader reader)
		{
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
		}
	}

	/// <summary>
	/// Derives from BuildingState, so checks of the form "is BuildingState" also match a sleeping
	/// player, and exiting sleep also runs the building exit logic.
	/// </summary>
	public class SleepingState : BuildingState
	{
		private Effect m_SleepingEffect;

		protected override StateCode Code => StateCode.Sleeping;

		public bool IsSleeping => m_SleepingEffect != null;

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
		}

		public SleepingState(NetworkReader reader) : base(reader)
		{
		}

		public SleepingState(BuildingState s) : base(s)
		{
		}

		protected override void OnAuthEnter()
		{
			base.OnAuthEnter();
			// The cost is paid from the player and the current building's inventory when there is
			// one, and from the player alone otherwise.
			Building currentBuilding = SC.Player.Buildings.GetCurrentBuilding();
			if (currentBuilding != null)
			{
				SC.m_SleepingCost.Pay(SC.Player, SC.Player.Inventory, currentBuilding.Inventory);
			}
			else
			{
				SC.m_SleepingCost.Pay(SC.Player);
			}
			SC.Player.CmdAddEffect(SC.m_SleepingEffectId, false);
			// Keeps a reference to the effect only for DebugInfo and IsSleeping; AuthUpdate checks
			// the effect by Id instead.
			m_SleepingEffect = SC.Player.Effects.FirstOrDefault((Effect e) => e.Id == SC.m_SleepingEffectId);
		}

		public override bool AuthUpdate()
		{
			if (!SC.HasAuthority)
			{
				return false;
			}
			base.AuthUpdate();
			// Once the sleeping effect is gone, the player drops back to a BuildingState with the
			// same positions. AuthSetState already marks Data dirty, so this returns false.
			if (!SC.Player.HasEffect(SC.m_SleepingEffectId))
			{
				SC.AuthSetState(new BuildingState(this));
			}
			return false;
		}

		protected override void OnAuthExit()
		{
			// Finishes the effect only while it is still active, so a sleep that ended because the
			// effect expired does not finish it twice. The base exit then moves the player back to
			// the enter position.
			if (SC.Player.HasEffect(SC.m_SleepingEffectId))
			{
				SC.Player.CmdFinishEffect(SC.m_SleepingEffectId);
			}
			base.OnAuthExit();
		}

		public override string DebugInfo => "Slepping effect: " + ((m_SleepingEffect != null) ? m_SleepingEffect.ToString() : "null");
	}

	public class MedicalBedState : State
	{
		/// <summary>
		/// The position the player had when entering the bed; on exit it is restored, but the
		/// rotation is not.
		/// </summary>
		private readonly Vector3 m_EnterPosition;

		private readonly Vector3 m_BedPosition;

		private readonly Quaternion m_BedRotation;

		private readonly bool m_HasEnterPosition;

		public override string DebugInfo
		{
			get
			{
				return "MedicalBedState\nBed pos: " + m_BedPosition.ToString() + "\nBed rot: " + m_BedRotation.ToString();
			}
		}

		public MedicalBedState(Vector3 playerPosition, Quaternion playerRotation, Vector3 bedPosition, Quaternion bedRotation)
		{
			m_EnterPosition = playerPosition;
			m_BedPosition = bedPosition;
			m_BedRotation = bedRotation;
			m_HasEnterPosition = true;
		}

		public MedicalBedState(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			m_BedPosition = reader.ReadVector3();
			m_BedRotation = reader.ReadQuaternion();
			// Formats older than V21 did not store the enter position, so a bed state loaded from
			// them leaves the player where they are on exit.
			if (formatVersion < KeyValueStorage.FormatVersion.V21)
			{
				m_HasEnterPosition = false;
				return;
			}
			m_EnterPosition = reader.ReadVector3();
			m_HasEnterPosition = true;
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(m_BedPosition);
			writer.Write(m_BedRotation);
			// The enter position is always written, which matches the reader for V21 and later
			// formats.
			writer.Write(m_EnterPosition);
		}

		protected override StateCode Code => StateCode.MedicalBed;

		protected override void OnAuthEnter()
		{
			SC.Player.Control.AuthSetTrigger("MedicalBed");
			SC.Player.CmdAddEffect("MedicalBed", false);
			SC.Player.transform.position = m_BedPosition;
			SC.Player.transform.rotation = m_BedRotation;
			SC.Player.Control.AuthSetInMedicalBed(true);
			// The box collider is on only while in the bed, and the visual side turns off the
			// CharacterController for the same span.
			SC.Player.Control.GetComponent<BoxCollider>().enabled = true;
		}

		protected override void OnVisualEnter()
		{
			SC.Player.Control.GetComponent<CharacterController>().enabled = false;
		}

		protected override void OnAuthExit()
		{
			SC.Player.Control.AuthSetTrigger("MedicalBedOver");
			SC.Player.CmdFinishEffect("MedicalBed");
			if (m_HasEnterPosition)
			{
				SC.Player.transform.position = m_EnterPosition;
			}
			SC.Player.Control.AuthSetInMedicalBed(false);
			SC.Player.Control.GetComponent<BoxCollider>().enabled = false;
		}

		protected override void OnVisualExit()
		{
			SC.Player.Control.GetComponent<CharacterController>().enabled = true;
		}
	}

	public class BuildingState : State
	{
		/// <summary>
		/// Not readonly, because AuthChangeBuildingEnterPosition can move the exit point while the
		/// player is inside.
		/// </summary>
		private Vector3 m_EnterPosition;

		private readonly Vector3 m_BuildingPosition;

		private readonly bool m_CanEnter;

		public override string DebugInfo => "BuildingState\nEnter pos: " + m_EnterPosition + "\nBuilding pos: " + m_BuildingPosition + "\nCan enter: " + m_CanEnter;

		protected override StateCode Code => StateCode.Building;

		public BuildingState(Vector3 enterPosition, Vector3 buildingPosition, bool canEnter)
		{
			m_EnterPosition = enterPosition;
			m_BuildingPosition = buildingPosition;
			m_CanEnter = canEnter;
		}

		public BuildingState(BuildingState s) : this(s.m_EnterPosition, s.m_BuildingPosition, s.m_CanEnter)
		{
		}

		public BuildingState(NetworkReader reader)
		{
			m_EnterPosition = reader.ReadVector3();
			m_BuildingPosition = reader.ReadVector3();
			m_CanEnter = reader.ReadBoolean();
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(m_EnterPosition);
			writer.Write(m_BuildingPosition);
			writer.Write(m_CanEnter);
		}

		protected override void OnAuthEnter()
		{
			base.OnAuthEnter();
			// When canEnter is false, the player stays in place and stays visible and is only
			// flagged as in a building.
			if (m_CanEnter)
			{
				SC.Player.transform.position = m_BuildingPosition;
			}
			SC.Player.Control.AuthSetInBuilding(true);
		}

		protected override void OnAuthExit()
		{
			base.OnAuthExit();
			if (m_CanEnter)
			{
				SC.Player.transform.position = m_EnterPosition;
			}
			SC.Player.Control.AuthSetInBuilding(false);
		}

		protected override void OnVisualEnter()
		{
			base.OnVisualEnter();
			if (m_CanEnter)
			{
				SC.Player.SetVisible(false);
			}
		}

		protected override void OnVisualExit()
		{
			base.OnVisualExit();
			if (m_CanEnter)
			{
				SC.Player.SetVisible(true);
			}
		}

		public void AuthChangeEnterPosition(Vector3 enterPosition)
		{
			m_EnterPosition = enterPosition;
		}
	}

	public class NearDeathState : State
	{
		/// <summary>
		/// The same value that the controller's death check passes to AuthSetNearDeathState.
		/// </summary>
		public const float DefaultTime = 10f;

		private float m_TotalTime;

		private float m_NearDeathTime;

		/// <summary>
		/// Runs one second ahead of m_NearDeathTime. For a time of 10, it starts at 11 while
		/// m_NearDeathTime starts at 10. m_NearDeathTime reaches 0 when this value reaches 1, and
		/// death fires only when this value drops below Mathf.Epsilon, about one second later.
		/// </summary>
		private float m_RealValue;

		/// <summary>
		/// Not serialized, so each instance, including one rebuilt from a reader, opens the
		/// near-death window once on its first AuthUpdate.
		/// </summary>
		private bool m_WindowOpened;

		protected override StateCode Code => StateCode.NearDeath;

		/// <summary>
		/// Falls from 1 to 0 over the countdown, then goes slightly negative, down to about
		/// -1/total, during the final second before death.
		/// </summary>
		public float NormalizedTime => m_NearDeathTime / m_TotalTime;

		public override string DebugInfo
		{
			get
			{
				return "NearDeathState\nTotal time: " + m_TotalTime + "\nNear death time: " + m_NearDeathTime + "\nWindow opened: " + m_WindowOpened + "\n";
			}
		}

		public NearDeathState(float time)
		{
			m_TotalTime = time;
			m_NearDeathTime = m_TotalTime;
			m_RealValue = m_NearDeathTime + 1f;
		}

		public NearDeathState(NetworkReader reader)
		{
			m_TotalTime = reader.ReadSingle();
			m_NearDeathTime = reader.ReadSingle();
			m_RealValue = reader.ReadSingle();
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(m_TotalTime);
			writer.Write(m_NearDeathTime);
			writer.Write(m_RealValue);
		}

		protected override void OnAuthEnter()
		{
			base.OnAuthEnter();
			SC.Player.Control.AuthSetNearDeath(true);
		}

		protected override void OnAuthExit()
		{
			base.OnAuthExit();
			SC.Player.Control.AuthSetNearDeath(false);
		}

		public override bool AuthUpdate()
		{
			if (!m_WindowOpened)
			{
				SC.Player.Windows.OpenOrQueueWindow(WindowType.NearDeathWindow);
				m_WindowOpened = true;
			}
			// Subtracts frame time from m_RealValue and derives the countdown shown to the player
			// from it.
			m_NearDeathTime = (m_RealValue -= Time.deltaTime) - 1f;
			if (m_RealValue < Mathf.Epsilon)
			{
				m_RealValue = 0f;
				// AuthDeath replaces Data.State inside this call, so the SetDirty message in
				// OnUpdate names DeathState.
				SC.AuthDeath();
			}
			// Always reports a change, because the countdown moves every frame and must be resent.
			return true;
		}
	}

	public class DeathState : State
	{
		private bool m_WindowOpened;

		protected override StateCode Code => StateCode.Death;

		public override string DebugInfo => "DeatState\nWindow opened: " + m_WindowOpened;

		public DeathState()
		{
		}

		public DeathState(NetworkReader reader)
		{
		}

		protected override void OnAuthEnter()
		{
			base.OnAuthEnter();
			// Set before AuthUpdate can run, so an instance entered here never opens the death
			// window itself. A DeathState rebuilt from a reader starts false and opens the window
			// on its first AuthUpdate.
			m_WindowOpened = true;
			SC.Player.AuthDropAfterDeath();
			SC.Player.Control.AuthSetDeath(true);
			SC.Player.Creatures.CmdUntameCurrent();
			// Asks the map controller, addressed by its UID, to show a death marker at the
			// player's current position.
			SC.Player.SendCommand(new ShowDeathPlaceIconCmd
			{
				Receiver = (uint)SC.Player.Locator.ObjectCreator.MapController.UID,
				PlayerUID = SC.Player.UID,
				Position = SC.Player.Position
			});
		}

		public override bool AuthUpdate()
		{
			if (!m_WindowOpened)
			{
				SC.Player.Windows.OpenOrQueueWindow(WindowType.DeathWindow);
				m_WindowOpened = true;
			}
			return base.AuthUpdate();
		}

		protected override void OnAuthExit()
		{
			base.OnAuthExit();
			SC.Player.Control.AuthSetDeath(false);
		}
	}

	public class TinkeringState : State
	{
		protected override StateCode Code => StateCode.Tinkering;

		public TinkeringState()
		{
		}

		public TinkeringState(NetworkReader reader)
		{
		}

		protected override void OnAuthEnter()
		{
			// Clears any pending Cancel trigger first, so the BuildAction animation is not
			// cancelled straight away.
			SC.Player.Control.AuthResetTrigger("Cancel");
			SC.Player.Control.AuthSetTrigger("BuildAction");
			SC.Player.Control.AuthSetTinkering(true);
		}

		protected override void OnAuthExit()
		{
			SC.Player.Control.AuthSetTinkering(false);
			SC.Player.Control.AuthCancel();
		}

		public override string DebugInfo => "Tinkering";
	}

	public class PeriscopeState : State
	{
		protected override StateCode Code => StateCode.Periscope;

		public override string DebugInfo => "Periscope";

		public PeriscopeState()
		{
		}

		public PeriscopeState(NetworkReader reader)
		{
		}

		protected override void OnAuthEnter()
		{
			// Exit always returns the player to Bunker, whatever environment they were in before
			// entering.
			SC.Player.AuthChangeEnvironment(PlayerEnv.Outside);
			AudioFilters.Instance.SetHighPassFilter(true);
		}

		protected override void OnAuthExit()
		{
			SC.Player.AuthChangeEnvironment(PlayerEnv.Bunker);
			AudioFilters.Instance.SetHighPassFilter(false);
		}
	}

	public class TurretState : State
	{
		private Vector3 m_EnterPosition;

		public override string DebugInfo => "Turret";

		public TurretState(Vector3 enterPosition)
		{
			m_EnterPosition = enterPosition;
		}

		public TurretState(NetworkReader reader)
		{
			m_EnterPosition = reader.ReadVector3();
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(m_EnterPosition);
		}

		protected override StateCode Code => StateCode.Turret;

		protected override void OnAuthEnter()
		{
			base.OnAuthEnter();
			SC.Player.Control.AuthSetTrigger("Turret");
			// Movement and attacks are blocked under the Turret key and released under the same
			// key on exit, which leaves other blockers untouched.
			SC.Player.Control.AuthSetCanMove(MoveBlocker.Turret, false);
			SC.Player.Control.AuthSetCanAttack(AttackBlocker.Turret, false);
		}

		protected override void OnAuthExit()
		{
			base.OnAuthExit();
			SC.Player.Control.AuthSetTrigger("TurretOff");
			SC.Player.transform.position = m_EnterPosition;
			SC.Player.Control.AuthSetCanMove(MoveBlocker.Turret, true);
			SC.Player.Control.AuthSetCanAttack(AttackBlocker.Turret, true);
		}
	}

	[SerializeField]
	[Header("Sleeping state data")]
	private Cost m_SleepingCost;

	[SerializeField]
	private string m_SleepingEffectId = "Sleeping";

	private Player m_Player;

	private PeriodicUpdater m_DeathCheckUpdater;

	/// <summary>
	/// Starts with an empty delegate, so it can be raised without a null check.
	/// </summary>
	public event Action<State, State> StateChanged = delegate
	{
	};

	public string SleepingEffectId => m_SleepingEffectId;

	public State CurrentState => Data.State;

	/// <summary>
	/// Looks up the Player component on first use and caches it.
	/// </summary>
	private Player Player => m_Player ?? (m_Player = GetComponent<Player>());

	public override void CreateInitialData()
	{
		base.CreateInitialData();
		// A fresh player starts in NormalState, and the state is marked dirty so it gets sent.
		Data.State = new NormalState();
		SetDirty();
	}

	public override string DebugInfo => "State: " + ((Data.State != null) ? Data.State.DebugInfo : "null");

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		// Command handlers are the route by which non-authoritative peers ask for a state change;
		// each one calls the matching Auth method here.
		base.Identity.RegisterCommandHandler(delegate(SleepingStateCmd _)
		{
			AuthSleep();
		});
		base.Identity.RegisterCommandHandler(delegate(WakeUpCmd _)
		{
			AuthWakeUp();
		});
		base.Identity.RegisterCommandHandler(delegate(MedicalBedStateCmd cmd)
		{
			AuthSetInMedicalBed(cmd.Position, cmd.Rotation);
		});
		base.Identity.RegisterCommandHandler(delegate(NormalStateCmd cmd)
		{
			AuthNormal();
		});
		base.Identity.RegisterCommandHandler(delegate(TinkeringStateCmd cmd)
		{
			AuthSetTinkeringState();
		});
		base.Identity.RegisterCommandHandler(delegate(InBuildingStateCmd cmd)
		{
			AuthBuidling(cmd.EnterPosition, cmd.BuildingPosition, cmd.CanEnter);
		});
		base.Identity.RegisterCommandHandler(delegate(ChangeBuildingStateEnterPositionCmd cmd)
		{
			AuthChangeBuildingEnterPosition(cmd.EnterPosition);
		});
		base.Identity.RegisterCommandHandler(delegate(PeriscopeStateCmd cmd)
		{
			AuthSetPeriscopeState();
		});
		base.Identity.RegisterCommandHandler(delegate(TurretStateCmd cmd)
		{
			AuthSetTurretState(cmd.EnterPosition);
		});
		// Runs here and again after every deserialize, and is followed by forwarding Data's change
		// notifications to this component's StateChanged subscribers.
		Data.Init(this);
		Data.StateChanged += delegate(State old, State n)
		{
			this.StateChanged(old, n);
		};
		// Once a second on the authoritative side, a dead player who is not already dying or dead
		// is put into a 10-second near-death countdown.
		m_DeathCheckUpdater = new PeriodicUpdater(delegate
		{
			if (Player.Dead && !(Data.State is DeathState) && !(Data.State is NearDeathState))
			{
				AuthSetNearDeathState(10f);
			}
		}, 1f);
		// Only Normal, Death and NearDeath survive initialization; any other loaded state, such as
		// Building or Sleeping, has its AuthExit run and is replaced by Normal.
		if (hasAuthority && MustBeMadeNormalState(Data.State))
		{
			AuthNormal();
		}
	}

	private bool MustBeMadeNormalState(State state)
	{
		return !(state is NormalState) && !(state is DeathState) && !(state is NearDeathState);
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		Data.Init(this);
	}

	/// <summary>
	/// These Cmd methods always send a command, even with authority. The exceptions are the
	/// Periscope and Turret ones, which apply the change directly when this peer has authority.
	/// </summary>
	public void CmdNormal()
	{
		SendCommand(new NormalStateCmd());
	}

	public void CmdSleep()
	{
		SendCommand(new SleepingStateCmd());
	}

	public void CmdWakeUp()
	{
		SendCommand(new WakeUpCmd());
	}

	public void CmdSetInMedicalBed(Vector3 position, Quaternion rotation)
	{
		SendCommand(new MedicalBedStateCmd
		{
			Position = position,
			Rotation = rotation
		});
	}

	public void CmdSetInBuilding(Vector3 enterPosition, Vector3 buildingPosition, bool canEnter)
	{
		SendCommand(new InBuildingStateCmd
		{
			EnterPosition = enterPosition,
			BuildingPosition = buildingPosition,
			CanEnter = canEnter
		});
	}

	public void CmdSetPeriscopeState()
	{
		if (HasAuthority)
		{
			AuthSetPeriscopeState();
		}
		else
		{
			SendCommand(new PeriscopeStateCmd());
		}
	}

	public void CmdSetTurretState(Vector3 enterPosition)
	{
		if (HasAuthority)
		{
			AuthSetTurretState(enterPosition);
		}
		else
		{
			SendCommand(new TurretStateCmd
			{
				EnterPosition = enterPosition
			});
		}
	}

	public void CmdSetTinkeringState()
	{
		SendCommand(new TinkeringStateCmd());
	}

	/// <summary>
	/// Order matters: the old state exits before Data changes and the new one enters after it, so
	/// the exit hooks see the old state and the enter hooks see the new one. Null is allowed on
	/// either side.
	/// </summary>
	private void AuthSetState(State state)
	{
		State state2 = Data.State;
		if (state2 != null)
		{
			state2.AuthExit();
		}
		Data.State = state;
		if (Data.State != null)
		{
			Data.State.AuthEnter();
		}
		SetDirty("SetState");
	}

	private void AuthSleep()
	{
		// Also true while already sleeping, since SleepingState is a BuildingState.
		if (!(CurrentState is BuildingState))
		{
			Debug.LogError("Sleep is allowed only when in building!");
			return;
		}
		Building currentBuilding = Player.Buildings.GetCurrentBuilding();
		// Sleeping needs a current building and the ability to pay from the player and the
		// building's inventories; otherwise the request is silently dropped.
		if (currentBuilding != null && CanPayForSleeping(Player.Inventory, currentBuilding.Inventory))
		{
			AuthSetState(new SleepingState(CurrentState as BuildingState));
		}
	}

	public void AuthWakeUp()
	{
		if (!(CurrentState is SleepingState))
		{
			Debug.LogError("Calling AuthWakeUp is allowed only when sleeping!");
		}
		else
		{
			// Copies the enter position, building position and canEnter flag out of the sleeping
			// state.
			AuthSetState(new BuildingState((CurrentState as SleepingState)));
		}
	}

	public void AuthNormal()
	{
		AuthSetState(new NormalState());
	}

	public void AuthSetPeriscopeState()
	{
		AuthSetState(new PeriscopeState());
	}

	public void AuthSetTurretState(Vector3 enterPosition)
	{
		AuthSetState(new TurretState(enterPosition));
	}

	public void AuthBuidling(Vector3 enterPosition, Vector3 buildingPosition, bool canEnter)
	{
		AuthSetState(new BuildingState(enterPosition, buildingPosition, canEnter));
	}

	public void AuthChangeBuildingEnterPosition(Vector3 enterPosition)
	{
		// Only an active BuildingState, including a SleepingState, takes the new exit point; in
		// any other state the call does nothing.
		if (Data.State is BuildingState buildingState)
		{
			buildingState.AuthChangeEnterPosition(enterPosition);
			SetDirty("ChangeBuildingEnterPosition");
		}
	}

	public void AuthDeath()
	{
		AuthSetState(new DeathState());
	}

	public void AuthSetNearDeathState(float nearDeathTime)
	{
		AuthSetState(new NearDeathState(nearDeathTime));
	}

	private void AuthSetInMedicalBed(Vector3 position, Quaternion rotation)
	{
		AuthSetState(new MedicalBedState(Player.transform.position, Player.transform.rotation, position, rotation));
	}

	public void AuthSetTinkeringState()
	{
		AuthSetState(new TinkeringState());
	}

	public Cost SleepingCost => m_SleepingCost;

	public bool CanPayForSleeping()
	{
		return m_SleepingCost.CanPay(Player);
	}

	public bool CanPayForSleeping(params IInventory[] inventories)
	{
		return m_SleepingCost.CanPay(Player, inventories);
	}

	/// <summary>
	/// Visual updates run on every peer, while the death check and AuthUpdate run only with
	/// authority; a true return from AuthUpdate marks the state dirty, tagged with the current
	/// state's name.
	/// </summary>
	public override void OnUpdate()
	{
		base.OnUpdate();
		if (Data.State != null)
		{
			Data.State.VisualUpdate();
		}
		if (!HasAuthority)
		{
			return;
		}
		m_DeathCheckUpdater.Update();
		if (Data.State != null && Data.State.AuthUpdate())
		{
			SetDirty(Data.State.ToString() + " changed");
		}
	}

	private void FixedUpdate()
	{
		if (Data.State != null)
		{
			Data.State.FixedUpdate();
		}
	}
}

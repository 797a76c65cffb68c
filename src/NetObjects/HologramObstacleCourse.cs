/*
 * Runs a hologram obstacle course as a five-step terminal state machine that moves only forward.
 * CmdStartCourse leaves Inactive for StepMutants, which opens the entrance, lights the course and
 * spawns a mutant hologram at each spawn point. A player entering the first trigger spawns a
 * werewolf hologram. A player entering the second trigger breaks the wall and spawns a real
 * werewolf. Every spawned creature's UID is collected in the shared SpawnedCreatures list. Once
 * the list has grown past the werewolf spawn and no listed creature is alive, the course completes
 * and the exit door opens.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Sound))]
	public class HologramObstacleCourse : NewTerminal<HologramObstacleCourseData>
	{
		[SerializeField]
		private List<WendigoBasementLight> m_CourseLights;

		[SerializeField]
		private NewDoor m_EntranceDoor;

		[SerializeField]
		private string m_TurnOnSoundId;

		[Space]
		[SerializeField]
		private NewDoor m_ExitDoor;

		[SerializeField]
		private string m_TurnOffSoundId;

		[Header("Steps")]
		[SerializeField]
		private List<Transform> m_SpawnPoints;

		[SerializeField]
		private PlayerTrigger m_PlayerTriggerHoloWerewolf;

		[SerializeField]
		private PlayerTrigger m_PlayerTriggerTrueWerewolf;

		[SerializeField]
		private Transform m_HoloWerewolfSpawnPoint;

		[SerializeField]
		private Transform m_TrueWerewolfSpawnPoint;

		[SerializeField]
		private HologramBrokenWall m_BrokenWall;

		/// <summary>
		/// Builds one instance of each step keyed by its Id, so the GetStateById lookups below
		/// depend on these Id strings matching.
		/// </summary>
		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				INewTerminalState inactive = new Inactive(this);
				INewTerminalState stepMutants = new StepMutants(this);
				INewTerminalState stepHoloWerewolf = new StepHoloWerewolf(this);
				INewTerminalState stepTrueWerewolf = new StepTrueWerewolf(this);
				INewTerminalState completed = new Completed(this);
				return new Dictionary<string, INewTerminalState>
				{
					{ inactive.Id, inactive },
					{ stepMutants.Id, stepMutants },
					{ stepHoloWerewolf.Id, stepHoloWerewolf },
					{ stepTrueWerewolf.Id, stepTrueWerewolf },
					{ completed.Id, completed }
				};
			}
		}

		private INewTerminalState InactiveState => GetStateById("Inactive");

		private INewTerminalState StepMutantsState => GetStateById("StepMutants");

		private INewTerminalState StepHoloWerewolfState => GetStateById("StepHoloWerewolf");

		private INewTerminalState StepTrueWerewolfState => GetStateById("StepTrueWerewolf");

		private INewTerminalState CompletedState => GetStateById("Completed");

		public override void OnInit(bool hasAuthority)
		{
			base.OnInit(hasAuthority);
			// Handlers are attached here and removed in OnUninit; both subscribe and unsubscribe
			// must stay paired to avoid duplicate or dangling handlers.
			m_PlayerTriggerHoloWerewolf.PlayerEntered += OnPlayerEnteredAuthHolo;
			m_PlayerTriggerTrueWerewolf.PlayerEntered += OnPlayerEnteredAuthTrue;
		}

		public override void OnUninit()
		{
			base.OnUninit();
			m_PlayerTriggerHoloWerewolf.PlayerEntered -= OnPlayerEnteredAuthHolo;
			m_PlayerTriggerTrueWerewolf.PlayerEntered -= OnPlayerEnteredAuthTrue;
		}

		/// <summary>
		/// Only starts from Inactive, so repeated start commands during or after a run do nothing.
		/// </summary>
		public void CmdStartCourse()
		{
			if (base.State.IsEqual(InactiveState))
			{
				CmdSetState(StepMutantsState);
			}
		}

		/// <summary>
		/// The creature is requested at the given position with identity rotation, keyed by the
		/// tile code of that position. Its UID joins SpawnedCreatures only when the creation
		/// callback runs, which is later than this call returns.
		/// </summary>
		private void SpawnCreatureOnPoint(string creatureId, Vector3 position)
		{
			Locator.ObjectCreator.RequestCreateWithData(creatureId, TileTemplate.GetIndex(position).ToCode(), NetData.SerializeObject(new List<NetData> { new NetTransformData
			{
				Position = position,
				Rotation = Quaternion.identity
			} }), delegate(NetIdentity identity)
			{
				base.Data.SpawnedCreatures.Add(identity.UID);
				SetDirty("HolObstacleCourse: Creature added in SpawnedCreatures list");
			});
		}

		/// <summary>
		/// Returns true as soon as one listed creature is found and not dead. UIDs that resolve to
		/// no creature count as not alive, and an empty list gives false.
		/// </summary>
		private bool IsAnyCreatureAlive()
		{
			foreach (KeyValueStorage.UID spawnedCreature in base.Data.SpawnedCreatures)
			{
				Creature creature = Locator.ObjectCreator.Get<Creature>(spawnedCreature);
				if (creature != null && !creature.Dead)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Requiring the previous step keeps the steps in order: re-entering this trigger later, or
		/// entering it before the course starts, changes nothing.
		/// </summary>
		private void OnPlayerEnteredAuthHolo(Player _player)
		{
			if (HasAuthority && base.State.IsEqual(StepMutantsState))
			{
				AuthSetState(StepHoloWerewolfState);
			}
		}

		private void OnPlayerEnteredAuthTrue(Player _player)
		{
			if (HasAuthority && base.State.IsEqual(StepHoloWerewolfState))
			{
				AuthSetState(StepTrueWerewolfState);
			}
		}

		public class Inactive : NewTerminalState<HologramObstacleCourse>
		{
			public override string Id => "Inactive";

			public Inactive(HologramObstacleCourse terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// While idle, every course light is put into its error look.
			/// </summary>
			public override void AuthEnterState()
			{
				base.AuthEnterState();
				foreach (WendigoBasementLight courseLight in base.Terminal.m_CourseLights)
				{
					courseLight.CmdSetError();
				}
			}
		}

		public class StepMutants : NewTerminalState<HologramObstacleCourse>
		{
			public override string Id => "StepMutants";

			public StepMutants(HologramObstacleCourse terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				base.Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S16StartObstacleCourse"));
				base.Terminal.m_EntranceDoor.CmdOpen();
				base.Terminal.Sound.CmdPlay(base.Terminal.m_TurnOnSoundId, 20f);
				foreach (WendigoBasementLight courseLight in base.Terminal.m_CourseLights)
				{
					courseLight.CmdActivate();
				}
				foreach (Transform spawnPoint in base.Terminal.m_SpawnPoints)
				{
					// One mutant hologram per spawn point; with four points, four UIDs are
					// eventually added to SpawnedCreatures.
					base.Terminal.SpawnCreatureOnPoint("MutantHologram", spawnPoint.position);
				}
			}
		}

		public class StepHoloWerewolf : NewTerminalState<HologramObstacleCourse>
		{
			public override string Id => "StepHoloWerewolf";

			public StepHoloWerewolf(HologramObstacleCourse terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				// A single werewolf hologram; the step advances only through the second player
				// trigger, not by killing it.
				base.Terminal.SpawnCreatureOnPoint("WerewolfHologram", base.Terminal.m_HoloWerewolfSpawnPoint.position);
			}
		}

		public class StepTrueWerewolf : NewTerminalState<HologramObstacleCourse>
		{
			private const float UPDATE_PERIOD = 1f;

			private float m_LastUpdateTime;

			/// <summary>
			/// Holds the list size taken on entry, kept locally on this state instance rather than
			/// in the synced data.
			/// </summary>
			private int m_CreatureCountAtEnter;

			public override string Id => "StepTrueWerewolf";

			public StepTrueWerewolf(HologramObstacleCourse terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				base.Terminal.m_BrokenWall.CmdBreak();
				// Counted before the werewolf spawn request. Example: four mutants plus one
				// hologram werewolf give 5, and the check in OnUpdate waits until the werewolf's
				// callback makes it 6.
				m_CreatureCountAtEnter = base.Terminal.Data.SpawnedCreatures.Count;
				base.Terminal.SpawnCreatureOnPoint("Werewolf", base.Terminal.m_TrueWerewolfSpawnPoint.position);
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				// The alive check runs at most about once per second. m_LastUpdateTime starts at
				// 0, so the first check happens on the first update after one second of game time.
				if (Time.time - m_LastUpdateTime > 1f)
				{
					m_LastUpdateTime = Time.time;
					// Completion waits until the werewolf's creation callback has grown the list.
					if (base.Terminal.Data.SpawnedCreatures.Count > m_CreatureCountAtEnter && !base.Terminal.IsAnyCreatureAlive())
					{
						base.Terminal.AuthSetState(base.Terminal.CompletedState);
					}
				}
			}
		}

		public class Completed : NewTerminalState<HologramObstacleCourse>
		{
			public override string Id => "Completed";

			public Completed(HologramObstacleCourse terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				// Opens the exit and plays a sound, ending the course; no state here leads out of
				// Completed.
				base.Terminal.m_ExitDoor.CmdOpen();
				base.Terminal.Sound.CmdPlay(base.Terminal.m_TurnOnSoundId, 25f);
			}
		}
	}
}

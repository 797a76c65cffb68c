/*
 * Runs a one-shot teleporter pickup as two states. In WaitingForPlayer, a use by a player with a
 * free inventory slot gives them a "MultiRevTeleporter" item and moves to Picked. Picked hides the
 * object and plays the guard and door animations. After 3 seconds it plays sound and effects on
 * players in the box. Once its 8-second timer passes, it moves those players near tile
 * "SideQuest-11-1", sets them Outside, sends them a thought and raises a quest event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Transport;
using NewNetMsg;

namespace NetObjects
{
	public class MultirevTeleporterTerminal : NewTerminal<MultirevTeleporterTerminalData>
	{
		[Header("MultirevTeleporter")]
		[SerializeField]
		private Animator guard1;
		[SerializeField]
		private Animator guard2;
		[SerializeField]
		private Animator guard3;
		[SerializeField]
		private Animator guard4;
		[SerializeField]
		private Animator door1;
		[SerializeField]
		private Animator door2;
		[SerializeField]
		private BoxCollider m_TeleportCollider;

		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				var waitingForFirePlayer  = new WaitingForPlayer(this);
				var picked = new Picked(this);

				return new Dictionary<string, INewTerminalState>
				{
					{ waitingForFirePlayer.Id, waitingForFirePlayer },
					{ picked.Id, picked }
				};
			}
		}

		private INewTerminalState WaitingForPlayerState => GetStateById("WaitingForPlayer");

		private INewTerminalState PickedState => GetStateById("Picked");
		
		/// <summary>
		/// Queried again on every read, so each use reflects the players standing in the box at
		/// that moment.
		/// </summary>
		private IEnumerable<Player> PlayersOnTile => m_TeleportCollider.GetObjectsInArea<Player>(1<<LayerMask.NameToLayer("Player"));	

		private void AuthTeleportAllPlayers()
		{
			if (!HasAuthority)
			{
				return;
			}
			
			// A single random offset is rolled per teleport and shared by every player: x and z
			// each fall in [-1, 1] and the height is 2.7 above the tile position.
			var teleportPosition = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("SideQuest-11-1")) + new Vector3(UnityEngine.Random.Range(-1f,1f),2.7f,UnityEngine.Random.Range(-1f,1f));

			foreach (var playerCollider in PlayersOnTile)
			{
				playerCollider.SendCommand(new SetTransformCmd
				{
					Position = teleportPosition,
					Rotation = playerCollider.transform.rotation
				});
				playerCollider.SendCommand(new ChangePlayerEnviromentCmd { TargetEnviroment = PlayerEnv.Outside });
				playerCollider.SendCommand(new ThinkCmdMsg { ThinkId = "S11TheEnd" });
			}
			Locator.ObjectCreator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11TeleportedIntoFuture"));
		}

		public class WaitingForPlayer : NewTerminalState<MultirevTeleporterTerminal>
		{
			public override string Id => "WaitingForPlayer";

			public WaitingForPlayer(MultirevTeleporterTerminal terminal) : base(terminal) 
			{ }

			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				// A sender that is not a player is ignored, and the state stays WaitingForPlayer.
				var receiver = Terminal.Locator.ObjectCreator.Get<Player>(sender);
				if (receiver == null)
				{
					return;
				}
				
				// A negative index means the inventory is full; the item is then not given and the
				// state does not change, so the player can try again later.
				int emptySlotIndex = receiver.Inventory.GetEmptySlot();
				if (emptySlotIndex >= 0)
				{
					receiver.SendCommand(new InvAddOrThrowCmd { Item = new Item("MultiRevTeleporter",1) });
					Terminal.AuthSetState(Terminal.PickedState);
				}
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.GetComponent<Renderer>().enabled = true;
				Terminal.GetComponent<Collider>().enabled = true;
			}
		}

		public class Picked : NewTerminalState<MultirevTeleporterTerminal>
		{
			public override string Id => "Picked";

			public Picked(MultirevTeleporterTerminal terminal) : base(terminal) 
			{ }

			/// <summary>
			/// Starts the 8-second teleport countdown in synced data, and on the authority starts
			/// the delayed sound and effects.
			/// </summary>
			public override void AuthEnterState()
			{
				base.AuthEnterState();
				Data.Timer = Terminal.StartTimeout();
				SetDirty();
				Terminal.StartCoroutine(AuthDelayedSound());
			}

			/// <summary>
			/// Runs on each peer: hides and disables the pickup and starts the guard and door
			/// animation sequence.
			/// </summary>
			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.GetComponent<Renderer>().enabled = false;
				Terminal.GetComponent<Collider>().enabled = false;
				Terminal.StartCoroutine(VisualGuardsStart());
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				// Teleports the players in the box once AuthCheckTimeout reports that 8 seconds
				// have passed since Picked started the timer.
				if (HasAuthority && Terminal.AuthCheckTimeout(ref Data.Timer, 8f))
				{
					Terminal.AuthTeleportAllPlayers();
				}
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.GetComponent<Renderer>().enabled = false;
				Terminal.GetComponent<Collider>().enabled = false;
			}

			/// <summary>
			/// Waits 3 seconds and then gives each player in the box a 5-second teleporter effect.
			/// The effect ends at about 3 + 5 = 8 seconds, when the teleport timeout fires.
			/// </summary>
			private IEnumerator AuthDelayedSound()
			{
				yield return new WaitForSeconds(3f);
				foreach (var playerCollider in Terminal.PlayersOnTile)
				{
					playerCollider.Sound.CmdPlay("teleport_long", 10f, true, false);
					playerCollider.SendCommand(new PlayTeleporterFXCmd
					{ 
						Activate = true, 
						Duration = 5f 
					});
				}
			}

			/// <summary>
			/// Speeds the four guard animators to 1.25 and triggers their move, then opens both
			/// doors 3 seconds later, in step with the delayed sound.
			/// </summary>
			private IEnumerator VisualGuardsStart()
			{
				Terminal.guard1.speed = 1.25f;
				Terminal.guard2.speed = 1.25f;
				Terminal.guard3.speed = 1.25f;
				Terminal.guard4.speed = 1.25f;
				Terminal.guard1.SetTrigger("Move");
				Terminal.guard2.SetTrigger("Move");
				Terminal.guard3.SetTrigger("Move");
				Terminal.guard4.SetTrigger("Move");
				yield return new WaitForSeconds(3f);
				Terminal.door1.SetTrigger("Open");
				Terminal.door2.SetTrigger("Open");
			}
		}
	}
}

/*
 * Runs a bridge-repair terminal as a three-state machine: before destruction, ready to build, and
 * built. States are created in StatesRegisterCreator and keyed by their Id, and the state
 * properties look them up by the same string, so each Id literal must match in both places.
 * Ready-to-build hides the terminal until the "IRIS816Flight" quest is completed. An authoritative
 * use there takes 100 wood and 50 stone, raises the repair quest event and TinkeringRequested,
 * then switches to built, which hides the temporary bridge, starts the bridge animation and turns
 * off the hazard colliders and fog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NetObjects;
using UnityEngine;

public class BridgeBuilder : NewTerminal, ITinkerable
{
	[SerializeField] private GameObject TranBridge;
	[SerializeField] private Animator trueBridge;
	[SerializeField] private Collider activeCollider;
	[SerializeField] private Collider deathBoxCollider;
	[SerializeField] private Collider deathSphereCollider;
	[SerializeField] private CutScene cutscene;
	[SerializeField] private GameObject content;
	[SerializeField] private CutSceneTrigger cutSceneTrigger;
	[SerializeField] private GameObject darkMatterFog;
	[SerializeField] private MindTrigger mindTrigger;
	public INewTerminalState BeforeBridgeDestructionState
	{
		get { return GetStateById("BeforeBridgeDestruction"); }
	}

	public INewTerminalState ReadyToBuildState
	{
		get { return GetStateById("ReadyToBuild"); }
	}

	public INewTerminalState BuildedState
	{
		get { return GetStateById("Builded"); }
	}

	/// <summary>
	/// Both costs must be met; HasEnoughResources checks them and a successful build removes
	/// exactly these amounts.
	/// </summary>
	private const int c_Wood = 100;
	private const int c_Stone = 50;

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			var beforeBridgeDestruction = new BeforeBridgeDestruction(this);
			var readyToBuild = new ReadyToBuild(this);
			var builded = new Builded(this);

			return new Dictionary<string, INewTerminalState>
			{
				{beforeBridgeDestruction.Id, beforeBridgeDestruction},
				{readyToBuild.Id, readyToBuild},
				{builded.Id, builded}
			};
		}
	}

	/// <summary>
	/// Starting state, in which the collider, content and mind trigger are all off so the terminal
	/// cannot be used.
	/// </summary>
	private class BeforeBridgeDestruction : NewTerminalState<BridgeBuilder>
	{
		public BeforeBridgeDestruction(BridgeBuilder terminal) : base(terminal) { }
		public override string Id { get { return "BeforeBridgeDestruction"; } }

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.activeCollider.enabled = false;
			Terminal.content.SetActive(false);
			Terminal.mindTrigger.gameObject.SetActive(false);
		}
	}

	private class ReadyToBuild : NewTerminalState<BridgeBuilder>
	{
		public ReadyToBuild(BridgeBuilder terminal) : base(terminal) { }

		public override string Id
		{
			get { return "ReadyToBuild"; }
		}

		private readonly WaitForSeconds m_QuestAwaiter = new WaitForSeconds(0.25f);

		/// <summary>
		/// If the quest is not yet complete, a polling coroutine hides the terminal until it is;
		/// each call here or in VisualEnterState starts its own coroutine.
		/// </summary>
		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			if (Terminal.Locator.QuestSystem.IsQuestCompleted("IRIS816Flight"))
			{
				Terminal.activeCollider.enabled = true;
				Terminal.content.SetActive(true);
			}
			else
			{
				Terminal.StartCoroutine(QuestCompleteAwaiter());
			}
			Terminal.mindTrigger.gameObject.SetActive(true);
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			if (Terminal.Locator.QuestSystem.IsQuestCompleted("IRIS816Flight"))
			{
				Terminal.activeCollider.enabled = true;
				Terminal.content.SetActive(true);
			}
			else
			{
				Terminal.StartCoroutine(QuestCompleteAwaiter());
			}
			Terminal.mindTrigger.gameObject.SetActive(true);
		}

		/// <summary>
		/// Runs on the terminal because the state is not a MonoBehaviour; it re-checks the quest
		/// every 0.25 s using one cached wait object.
		/// </summary>
		private IEnumerator QuestCompleteAwaiter()
		{
			Terminal.activeCollider.enabled = false;
			Terminal.content.SetActive(false);
			while (!Terminal.Locator.QuestSystem.IsQuestCompleted("IRIS816Flight"))
			{
				yield return m_QuestAwaiter;
			}
			Terminal.activeCollider.enabled = true;
			Terminal.content.SetActive(true);
		}
		
		

		/// <summary>
		/// Resources are checked before the transaction and again inside its callback, so the
		/// callback does nothing if the inventory changed in between. Items are removed after the
		/// quest event, and the switch to the built state comes last. With too few resources, a
		/// popup shows for 1.5 s instead.
		/// </summary>
		public override void AuthPerformState(KeyValueStorage.UID sender)
		{
			base.AuthPerformState(sender);
			var inventory = Terminal.Locator.ObjectCreator.Get<Player>(sender).Inventory;
			if (Terminal.HasEnoughResources(inventory))
			{
				Terminal.TryTransactionWithSimple(inventory, () =>
				{
					if (!Terminal.HasEnoughResources(inventory)) return;
					Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M2BridgeRepaired"));
					inventory.AuthRemoveSingleSlot("Wood", c_Wood);
					inventory.AuthRemoveSingleSlot("Stone", c_Stone);
					Terminal.TinkeringRequested(sender);
					Terminal.AuthSetState(Terminal.BuildedState);
				});
			}
			else
			{
				// окошко о нехватке ресурсов на починку
				Terminal.ShowPopupViaRpc("Interface:Building:Sleep:NoRes", 1.5f);
			}
		}
	}

	private class Builded : NewTerminalState<BridgeBuilder>
	{
		public Builded(BridgeBuilder terminal) : base(terminal){ }
		public override string Id { get { return "Builded"; } }

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.Sound.CmdPlay("BuildBridge", 10f);
			Terminal.cutSceneTrigger.Remove();
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.TranBridge.SetActive(false);
			Terminal.trueBridge.SetTrigger("Building");
			Terminal.cutscene.wall.enabled = false;
			Terminal.activeCollider.enabled = false;
			Terminal.deathBoxCollider.enabled = false;
			Terminal.deathSphereCollider.enabled = false;
			Terminal.darkMatterFog.SetActive(false);
		}

		/// <summary>
		/// Sets the same values as VisualEnterState, so a view refreshed in this state matches one
		/// that saw the state entered.
		/// </summary>
		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.TranBridge.SetActive(false);
			Terminal.trueBridge.SetTrigger("Building");
			Terminal.cutscene.wall.enabled = false;
			Terminal.activeCollider.enabled = false;
			Terminal.deathBoxCollider.enabled = false;
			Terminal.deathSphereCollider.enabled = false;
			Terminal.darkMatterFog.SetActive(false);
		}
	}

	/// <summary>
	/// Fails on the first shortfall; e.g. 120 wood with 49 stone fails the stone check.
	/// </summary>
	private bool HasEnoughResources(IInventory inv)
	{
		if (inv.CountTotal("Wood") < c_Wood) return false;
		if (inv.CountTotal("Stone") < c_Stone) return false;
		return true;
	}

	public override string HintText { get { return "Dialog:M2MilitaryTown:BuildBridge"; } }

	/// <summary>
	/// Starts with an empty handler, so it can be raised without a null check.
	/// </summary>
	public event Action<KeyValueStorage.UID> TinkeringRequested = a => { };
	
	public void AuthPerformAfterTinkering(KeyValueStorage.UID sender)
	{
	}
}

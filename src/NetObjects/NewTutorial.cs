/*
 * Runs an in-game tutorial as a tree of nodes keyed by the tutorial quest's progress step IDs.
 * Gameplay and UI events reach AuthNotifyEvent on the authority, either directly or through a
 * command sent from a non-authority copy. From there they go to the node for the quest's latest
 * step, to the current step, or to a one-off independent step that a matching event triggers.
 * Steps complete when their predicates match, and sequences start their children one after another
 * through Completed events. Assigning CurrentStep switches UI highlights on and off. Quest step
 * completions and tracking changes re-sync which node is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using Transport;
using UnityEngine;

namespace NetObjects
{
	public class NewTutorial : NetBehaviour<NewTutorialData>
	{
		/// <summary>
		/// Pairs a UI element with an optional item id; both values are passed unchanged to
		/// WantsToHighlightElement whenever the owning step becomes or stops being the current
		/// step.
		/// </summary>
		public class HighlightPair
		{
			public HighlightedElement Element;

			public string ItemId;

			public HighlightPair(HighlightedElement element, string itemId = "")
			{
				Element = element;
				ItemId = itemId;
			}
		}

		/// <summary>
		/// Base node: inactive until StartNode, reacts to events only while Active, and raises
		/// Completed once its condition matches so that a parent sequence can advance.
		/// </summary>
		public abstract class TutorialNodeAbstract
		{
			/// <summary>
			/// The default never matches, so a node left without a condition never finishes on its
			/// own; it stays until quest progress moves on or a parent resets it.
			/// </summary>
			public Func<TutorialEvent, bool> CompleteCondition = evt => false;

			public bool Active;

			public virtual void StartNode()
			{
				Active = true;
			}

			public virtual void Update(TutorialEvent evt)
			{
				if (Active && CompleteCondition(evt))
				{
					CompleteNode();
				}
			}

			public virtual void ResetNode()
			{
				Active = false;
			}

			/// <summary>
			/// Active is cleared before Completed fires, so handlers that inspect or restart this
			/// node see it already finished.
			/// </summary>
			protected virtual void CompleteNode()
			{
				Active = false;
				Completed?.Invoke(this);
			}

			public event Action<TutorialNodeAbstract> Completed;
		}

		/// <summary>
		/// Leaf node shown to the player. Starting it makes it the owner's CurrentStep, which turns
		/// on its highlights; resetting or completing it clears CurrentStep. Name tags independent
		/// steps in saved progress and is read by reset conditions such as the "WaitForBuilding"
		/// check.
		/// </summary>
		public class TutorialStep : TutorialNodeAbstract
		{
			public string Name;

			public string LocalizationKey;

			public float AppearingDelay;

			public List<HighlightPair> HighlightPairs;

			private NewTutorial m_NewTutorial;

			public TutorialStep(NewTutorial tutor, string locKey)
			{
				m_NewTutorial = tutor;
				LocalizationKey = locKey;
				AppearingDelay = 0f;
				HighlightPairs = new List<HighlightPair>();
			}

			public TutorialStep(NewTutorial tutor, string locKey, float delay = 0f, params HighlightPair[] highlightPairs)
			{
				m_NewTutorial = tutor;
				LocalizationKey = locKey;
				AppearingDelay = delay;
				HighlightPairs = new List<HighlightPair>();
				HighlightPairs.AddRange(highlightPairs);
			}

			public override void StartNode()
			{
				base.StartNode();
				// Assigned after base.StartNode, so Active is already true when CurrentStepChanged
				// handlers run.
				m_NewTutorial.CurrentStep = this;
			}

			public override void ResetNode()
			{
				m_NewTutorial.CurrentStep = null;
				base.ResetNode();
			}

			protected override void CompleteNode()
			{
				// Cleared before base.CompleteNode because Completed may make the parent start the
				// next step, which assigns CurrentStep itself; reversing the order would wipe that
				// next step out.
				m_NewTutorial.CurrentStep = null;
				base.CompleteNode();
			}
		}

		/// <summary>
		/// Runs children in order. Starting it starts only the first child, each child's completion
		/// starts the next one, and the last one completes the sequence. Its own CompleteCondition
		/// can finish it early, and ResetCondition restarts it from the first child. StartNode
		/// needs at least one child.
		/// </summary>
		public class TutorialSequence : TutorialNodeAbstract
		{
			private List<TutorialNodeAbstract> m_ChildNodes;

			public Func<TutorialEvent, bool> ResetCondition = evt => false;

			public Func<bool> SkipCondition = () => false;

			public TutorialSequence(params TutorialNodeAbstract[] nodes)
			{
				m_ChildNodes = new List<TutorialNodeAbstract>();
				foreach (TutorialNodeAbstract node in nodes)
				{
					m_ChildNodes.Add(node);
					// Each child reports completion back here; this handler is what advances the
					// sequence.
					node.Completed += OnChildNodeCompleted;
				}
			}

			public override void StartNode()
			{
				base.StartNode();
				// A skipped sequence completes at once, so its parent moves on as if it had been
				// played. For example, TBuildShelter is skipped when an unpacked shelter already
				// exists.
				if (SkipCondition())
				{
					CompleteNode();
					return;
				}
				m_ChildNodes[0].StartNode();
			}

			public override void Update(TutorialEvent evt)
			{
				// base.Update may complete the sequence through its own CompleteCondition; the
				// Active check then stops the event from reaching any children.
				base.Update(evt);
				if (!Active)
				{
					return;
				}
				// Reset is checked before the children see the event. For example, a BackAction
				// during the shelter build resets every child and restarts from the
				// Tip_SelectBuilding step, unless the skip condition now holds.
				if (ResetCondition(evt))
				{
					ResetNode();
					StartNode();
					return;
				}
				// Every child receives the event, but inactive ones ignore it. A child that
				// completes here starts the next child before the loop reaches it, so one event
				// can advance more than one step if it matches both conditions.
				foreach (TutorialNodeAbstract childNode in m_ChildNodes)
				{
					childNode.Update(evt);
				}
			}

			public override void ResetNode()
			{
				// Children are reset first; a TutorialStep among them clears CurrentStep and its
				// highlights.
				foreach (TutorialNodeAbstract childNode in m_ChildNodes)
				{
					childNode.ResetNode();
				}
				base.ResetNode();
			}

			private void OnChildNodeCompleted(TutorialNodeAbstract childNode)
			{
				// With four children, completing index 3 fails the check 3 < 3, so the sequence
				// itself completes; lower indexes start index + 1.
				int index = m_ChildNodes.IndexOf(childNode);
				if (index < m_ChildNodes.Count - 1)
				{
					m_ChildNodes[index + 1].StartNode();
					return;
				}
				CompleteNode();
			}
		}

		public const string TUTORIAL_QUEST_ID = "Tutorial";

		/// <summary>
		/// Maps a tutorial quest progress step ID to the node that runs while that step is the
		/// quest's latest.
		/// </summary>
		private Dictionary<string, TutorialNodeAbstract> m_TutorialNodes;

		/// <summary>
		/// Steps that appear outside the tutorial quest when their trigger event occurs. A key with
		/// a null or empty Value matches any value of the same event type.
		/// </summary>
		private Dictionary<TutorialEvent, TutorialStep> m_IndependentSteps;

		private TutorialStep m_CurrentStep;

		private Player m_Player;

		/// <summary>
		/// True from the start of an independent step until its lifetime expires, even if the step
		/// completes sooner, so no other independent step can start during that time.
		/// </summary>
		private bool m_IndependentStepInProgress;

		/// <summary>
		/// Seconds left before the independent step is cleared; counted down in OnUpdate.
		/// </summary>
		private float m_Lifetime;

		private Player Player
		{
			get
			{
				// Looks up the component lazily and caches it on first use.
				return m_Player = m_Player ?? GetComponent<Player>();
			}
		}

		public TutorialStep CurrentStep
		{
			get
			{
				return m_CurrentStep;
			}
			private set
			{
				// Returns early on the same value, so calling StartNode again on the current step
				// does not flash its highlights.
				if (m_CurrentStep == value)
				{
					return;
				}
				if (m_CurrentStep != null)
				{
					// Old highlights go off before new ones go on. An element shared by both
					// steps, such as ToolBuildings, therefore ends up highlighted.
					foreach (HighlightPair pair in m_CurrentStep.HighlightPairs)
					{
						WantsToHighlightElement(false, pair.Element, pair.ItemId);
					}
				}
				m_CurrentStep = value;
				CurrentStepChanged?.Invoke(m_CurrentStep);
				if (m_CurrentStep != null)
				{
					foreach (HighlightPair pair in m_CurrentStep.HighlightPairs)
					{
						WantsToHighlightElement(true, pair.Element, pair.ItemId);
					}
				}
			}
		}

		public event Action<TutorialStep> CurrentStepChanged = delegate { };

		public event Action<bool, HighlightedElement, string> WantsToHighlightElement = delegate { };

		public override void CreateInitialData()
		{
			base.CreateInitialData();
			// These keys must equal the Name of each independent step; a step whose Name is
			// missing here fails the TryGetValue in AuthNotifyEvent and never shows.
			Data.IndependentStepsProgress = new Dictionary<string, bool>();
			Data.IndependentStepsProgress.Add("ThrowHandStone", false);
			Data.IndependentStepsProgress.Add("ThrowWeapon", false);
			Data.IndependentStepsProgress.Add("TameAnimal", false);
			Data.IndependentStepsProgress.Add("StrongAttack", false);
		}

		/// <summary>
		/// Subscribes to quest, inventory and equipment events and builds both node tables;
		/// OnUninit removes the same subscriptions. The command handler lets non-authority copies
		/// forward events to AuthNotifyEvent.
		/// </summary>
		public override void OnInit(bool hasAuthority)
		{
			base.OnInit(hasAuthority);
			Locator.QuestSystem.OnQuestStepComplete += OnTutorialQuestStepUpdated;
			Locator.QuestSystem.OnTrackQuest += OnQuestTracked;
			Player.Inventory.SlotChanged += OnSlotChanged;
			Player.equipment.ItemEquipped += OnItemEquipped;
			Identity.RegisterCommandHandler<NotifyTutorialCmd>(NotifyEventCmdHandler);

			m_TutorialNodes = new Dictionary<string, TutorialNodeAbstract>();

			m_TutorialNodes.Add("TEssentials", new TutorialSequence(
				new TutorialStep(this, "Tip_Move")
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.Move
				},
				new TutorialStep(this, "Tip_RotateCamera")
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.RotateCamera
				}));

			m_TutorialNodes.Add("TEat", new TutorialStep(this, "Tip_Eat", 0f, new HighlightPair(HighlightedElement.InventorySlot, "EnergyBar"))
			{
				CompleteCondition = evt => evt.Type == TutorialEventType.Consume && evt.Value == "EnergyBar"
			});

			m_TutorialNodes.Add("TGrabShelter", new TutorialStep(this, "Tip_TakeShelter", 0f, new HighlightPair(HighlightedElement.ChestWithTents))
			{
				CompleteCondition = evt => evt.Type == TutorialEventType.TakeShelter
			});

			m_TutorialNodes.Add("TBuildShelter", new TutorialSequence(
				new TutorialStep(this, "Tip_SelectBuilding", 0f, new HighlightPair(HighlightedElement.ToolBuildings))
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "Toolbar:Buildings"
				},
				new TutorialStep(this, "Tip_ClickShelter", 0f, new HighlightPair(HighlightedElement.ToolBuildingsShelter))
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "ToolbarBuilding:Shelter"
				},
				new TutorialStep(this, "Tip_ClickToBuild", 0f)
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.BuildAccept && evt.Value == "Shelter"
				},
				new TutorialStep(this, "Tip_...waitforcomplete")
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.BuildComplete && evt.Value == "Shelter"
				})
			{
				// Its CompleteCondition repeats the last child's, so a matching BuildComplete
				// finishes the whole sequence whichever child is active.
				SkipCondition = () => Player.Buildings.ShelterInfo != null && !Player.Buildings.ShelterInfo.IsPacked,
				CompleteCondition = evt => evt.Type == TutorialEventType.BuildComplete && evt.Value == "Shelter",
				ResetCondition = evt => evt.Type == TutorialEventType.BackAction
			});

			// Builds the shelter unless it already stands, then enters it and learns Sprint, then
			// tries sprinting. Closing the shelter window restarts the enter-and-learn part, and
			// packing up the shelter restarts the whole first part.
			m_TutorialNodes.Add("TLearnSkill", new TutorialSequence(
				new TutorialSequence(
					new TutorialSequence(
						new TutorialStep(this, "Tip_SelectBuilding", 0f, new HighlightPair(HighlightedElement.ToolBuildings))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "Toolbar:Buildings"
						},
						new TutorialStep(this, "Tip_ClickShelter", 0f, new HighlightPair(HighlightedElement.ToolBuildingsShelter))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "ToolbarBuilding:Shelter"
						},
						new TutorialStep(this, "Tip_ClickToBuild")
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.BuildAccept && evt.Value == "Shelter"
						},
						new TutorialStep(this, "Tip_...waitforcomplete")
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.BuildComplete && evt.Value == "Shelter"
						})
					{
						SkipCondition = () => Player.Buildings.ShelterInfo != null && !Player.Buildings.ShelterInfo.IsPacked,
						CompleteCondition = evt => evt.Type == TutorialEventType.BuildComplete && evt.Value == "Shelter",
						ResetCondition = evt => evt.Type == TutorialEventType.BackAction
					},
					new TutorialSequence(
						new TutorialStep(this, "Tip_EnterShelter", 0f, new HighlightPair(HighlightedElement.ShelterBuilding))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.EnterBuilding && evt.Value == "Shelter"
						},
						new TutorialStep(this, "Tip_ChooseSprint", 0f, new HighlightPair(HighlightedElement.ShelterSkill, "Sprint"))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.SkillLearned && evt.Value == "Sprint"
						})
					{
						ResetCondition = evt => evt.Type == TutorialEventType.WindowClosed && evt.Value == "Shelter"
					})
				{
					ResetCondition = evt => evt.Type == TutorialEventType.Packup && evt.Value == "Shelter"
				},
				new TutorialStep(this, "Tip_TrySprint")
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.Sprint
				}));

			// The resource check (at least 20 Wood and 10 Stone) is re-evaluated on every
			// InventoryChanged event.
			m_TutorialNodes.Add("TBuildWorkshop", new TutorialSequence(
				new TutorialSequence(
					new TutorialStep(this, "Tip_GatherResources")
					{
						CompleteCondition = evt => evt.Type == TutorialEventType.InventoryChanged && Player.Inventory.CountTotal("Wood") >= 20 && Player.Inventory.CountTotal("Stone") >= 10
					})
				{
					SkipCondition = () => Player.Inventory.CountTotal("Wood") >= 20 && Player.Inventory.CountTotal("Stone") >= 10
				},
				new TutorialSequence(
					new TutorialStep(this, "Tip_SelectBuilding", 0f, new HighlightPair(HighlightedElement.ToolBuildings))
					{
						CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "Toolbar:Buildings"
					},
					new TutorialStep(this, "Tip_ClickWorkshop", 0f, new HighlightPair(HighlightedElement.ToolBuildingsWorkshop))
					{
						CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "ToolbarBuilding:Workshop"
					},
					new TutorialStep(this, "Tip_ClickToBuild")
					{
						CompleteCondition = evt => evt.Type == TutorialEventType.BuildAccept && evt.Value == "Workshop"
					},
					new TutorialStep(this, "Tip_...waitforcomplete")
					{
						Name = "WaitForBuilding",
						CompleteCondition = evt => evt.Type == TutorialEventType.BuildComplete && evt.Value == "Workshop"
					})
				{
					ResetCondition = evt => evt.Type == TutorialEventType.BackAction
				})
			{
				// Example: if Wood drops to 19 while the Tip_ClickWorkshop step is shown, the
				// sequence restarts at gathering; once the WaitForBuilding step is current,
				// spending the resources no longer resets it.
				ResetCondition = evt => evt.Type == TutorialEventType.InventoryChanged && CurrentStep.Name != "WaitForBuilding" && (Player.Inventory.CountTotal("Wood") < 20 || Player.Inventory.CountTotal("Stone") < 10)
			});

			m_TutorialNodes.Add("TCraftAxe", new TutorialSequence(
				new TutorialSequence(
					new TutorialSequence(
						new TutorialStep(this, "Tip_SelectBuilding", 0f, new HighlightPair(HighlightedElement.ToolBuildings))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "Toolbar:Buildings"
						},
						new TutorialStep(this, "Tip_ClickWorkshop", 0f, new HighlightPair(HighlightedElement.ToolBuildingsWorkshop))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.ButtonClick && evt.Value == "ToolbarBuilding:Workshop"
						},
						new TutorialStep(this, "Tip_ClickToBuild")
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.BuildAccept && evt.Value == "Workshop"
						},
						new TutorialStep(this, "Tip_...waitforcomplete")
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.BuildComplete && evt.Value == "Workshop"
						})
					{
						SkipCondition = () => Player.Buildings.WorkshopInfo != null && !Player.Buildings.WorkshopInfo.IsPacked,
						ResetCondition = evt => evt.Type == TutorialEventType.BackAction
					},
					new TutorialSequence(
						new TutorialStep(this, "Tip_EnterWorkshop", 0f, new HighlightPair(HighlightedElement.WorkshopBuilding))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.EnterBuilding && evt.Value == "Workshop"
						},
						new TutorialStep(this, "Tip_ChooseStoneAxe", 0f, new HighlightPair(HighlightedElement.WorkshopReciept, "StoneAxe"))
						{
							CompleteCondition = evt => evt.Type == TutorialEventType.Craft && evt.Value == "StoneAxe"
						})
					{
						ResetCondition = evt => evt.Type == TutorialEventType.WindowClosed && evt.Value == "Workshop"
					})
				{
					// Already owning a StoneAxe skips the workshop part entirely, and gaining one
					// by any means completes it.
					SkipCondition = () => Player.Inventory.CountTotal("StoneAxe") > 0,
					CompleteCondition = evt => evt.Type == TutorialEventType.InventoryChanged && Player.Inventory.CountTotal("StoneAxe") > 0,
					ResetCondition = evt => evt.Type == TutorialEventType.Packup && evt.Value == "Workshop"
				},
				new TutorialStep(this, "Tip_TakeStoneAxe", 0f, new HighlightPair(HighlightedElement.InventorySlot, "StoneAxe"))
				{
					Name = "EquipAxe",
					CompleteCondition = evt => evt.Type == TutorialEventType.Eqiup && evt.Value == "StoneAxe"
				})
			{
				// Losing the axe while the player is being asked to equip it restarts at crafting,
				// or skips straight back to equipping if an axe is still counted.
				ResetCondition = evt => evt.Type == TutorialEventType.InventoryChanged && CurrentStep.Name == "EquipAxe" && Player.Inventory.CountTotal("StoneAxe") <= 0
			});

			m_TutorialNodes.Add("TPackBuildings", new TutorialStep(this, "Tip_PackUp", 0f,
				new HighlightPair(HighlightedElement.ShelterPackup),
				new HighlightPair(HighlightedElement.WorkshopPackup),
				new HighlightPair(HighlightedElement.ShelterBuilding),
				new HighlightPair(HighlightedElement.WorkshopBuilding))
			{
				CompleteCondition = evt => evt.Type == TutorialEventType.Packup
					&& (evt.Value == "Shelter" || evt.Value == "Workshop")
					&& Player.Buildings.ShelterInfo != null && Player.Buildings.ShelterInfo.IsPacked
					&& Player.Buildings.WorkshopInfo != null && Player.Buildings.WorkshopInfo.IsPacked
			});

			// These steps have no CompleteCondition; they stay until the quest step changes and
			// AuthUpdateTutorialSteps moves on.
			m_TutorialNodes.Add("TFindHome", new TutorialStep(this, "Tip_FollowMarker"));

			m_TutorialNodes.Add("TFirstCellar", new TutorialStep(this, "Tip_EnterCellar", 0f, new HighlightPair(HighlightedElement.Hatch)));

			m_TutorialNodes.Add("TLightCampfire", new TutorialStep(this, "Tip_LightCampfire", 0f, new HighlightPair(HighlightedElement.CampfireBuilding)));

			// Gets a Stick if the player has none, roasts a torch at the campfire, then shows the
			// equip step. The middle sequence finishes as soon as any Torch reaches the inventory.
			m_TutorialNodes.Add("TEquipTorch", new TutorialSequence(
				new TutorialSequence(
					new TutorialSequence(
						new TutorialStep(this, "Tip_ChooseStick", 0f, new HighlightPair(HighlightedElement.WorkshopReciept, "Stick")))
					{
						SkipCondition = () => Player.Inventory.CountTotal("Stick") > 0,
						CompleteCondition = evt => evt.Type == TutorialEventType.InventoryChanged && Player.Inventory.CountTotal("Stick") > 0
					},
					new TutorialStep(this, "Tip_CraftTorch", 0f, new HighlightPair(HighlightedElement.CampfireBuilding))
					{
						CompleteCondition = evt => evt.Type == TutorialEventType.Roast && evt.Value == "Torch"
					})
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.InventoryChanged && Player.Inventory.CountTotal("Torch") > 0
				},
				new TutorialStep(this, ".....EQUIPTORCH", 0f, new HighlightPair(HighlightedElement.InventorySlot, "Torch"))));

			m_TutorialNodes.Add("TSecondCellar", new TutorialStep(this, "Tip_EnterCellar", 0f, new HighlightPair(HighlightedElement.Hatch)));

			m_TutorialNodes.Add("TFindMap", new TutorialSequence(
				new TutorialStep(this, "Tip_TakeMap", 0f, new HighlightPair(HighlightedElement.Alaskamap))
				{
					CompleteCondition = evt => evt.Type == TutorialEventType.TakeMap
				},
				new TutorialStep(this, "Tip_OpenMap", 0f, new HighlightPair(HighlightedElement.ToolMap))
				{
					Name = "OpenMap"
				}));

			m_IndependentSteps = new Dictionary<TutorialEvent, TutorialStep>();

			m_IndependentSteps.Add(new TutorialEvent(TutorialEventType.Eqiup, "HandStone"), new TutorialStep(this, "Tip_ThrowStone")
			{
				Name = "ThrowHandStone",
				CompleteCondition = evt => evt.Type == TutorialEventType.ThrowWeapon && evt.Value == "HandStone"
			});

			m_IndependentSteps.Add(new TutorialEvent(TutorialEventType.Attacking, ""), new TutorialStep(this, "Tip_StrongAttack")
			{
				Name = "StrongAttack",
				CompleteCondition = evt => evt.Type == TutorialEventType.StrongAttack
			});

			m_IndependentSteps.Add(new TutorialEvent(TutorialEventType.Attacked, ""), new TutorialStep(this, "Tip_ThrowWeapon")
			{
				Name = "ThrowWeapon",
				CompleteCondition = evt => evt.Type == TutorialEventType.ThrowWeapon
			});

			m_IndependentSteps.Add(new TutorialEvent(TutorialEventType.AnimalEatsBait, ""), new TutorialStep(this, "Tip_TameAnimal")
			{
				Name = "TameAnimal",
				CompleteCondition = evt => evt.Type == TutorialEventType.TameAnimal
			});
		}

		/// <summary>
		/// Only the authority starts the main quest and offers the skip window when the tutorial
		/// quest is still inactive. Node syncing is deferred to the end of the frame.
		/// </summary>
		protected override void OnEnabledAndInitialized(bool hasAuthority)
		{
			base.OnEnabledAndInitialized(hasAuthority);
			if (!HasAuthority)
			{
				return;
			}
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("StartMainQuest"));
			if (Player.QuestSystem.GetQuestById(TUTORIAL_QUEST_ID).QuestState == CompletionState.Inactive)
			{
				Player.Windows.OpenOrQueueWindow(WindowType.SkipTutorial);
			}
			if (isActiveAndEnabled)
			{
				StartCoroutine(ExecuteOnTheEndOfFrame(AuthUpdateTutorialSteps));
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (!HasAuthority)
			{
				return;
			}
			// Example: a step started with lifetime 8 at about 60 frames per second is cleared
			// after roughly 480 frames, which also removes its highlights.
			if (m_IndependentStepInProgress)
			{
				m_Lifetime -= Time.deltaTime;
				if (m_Lifetime <= 0f)
				{
					CurrentStep = null;
					m_IndependentStepInProgress = false;
				}
			}
		}

		public override void OnUninit()
		{
			base.OnUninit();
			Locator.QuestSystem.OnQuestStepComplete -= OnTutorialQuestStepUpdated;
			Locator.QuestSystem.OnTrackQuest -= OnQuestTracked;
			Player.Inventory.SlotChanged -= OnSlotChanged;
			Player.equipment.ItemEquipped -= OnItemEquipped;
		}

		/// <summary>
		/// Routes an event in priority order: the tutorial node when the tutorial quest is tracked,
		/// then the current step, then an independent step trigger.
		/// </summary>
		public void AuthNotifyEvent(TutorialEvent evt)
		{
			if (!HasAuthority)
			{
				return;
			}
			Quest trackedQuest = Locator.QuestSystem.TrackedQuest;
			if (trackedQuest?.ID == TUTORIAL_QUEST_ID)
			{
				TutorialNodeAbstract node;
				// Only the node for the latest progress step receives the event, and only while it
				// is active. The return that follows keeps independent steps from triggering while
				// the tutorial is tracked.
				if (m_TutorialNodes.TryGetValue(trackedQuest.GetProgress(null).Last().ID, out node) && node.Active)
				{
					node.Update(evt);
				}
				return;
			}
			if (CurrentStep != null)
			{
				CurrentStep.Update(evt);
				return;
			}
			// FirstOrDefault on a dictionary yields a default pair, whose Value is null when
			// nothing matches. Example: Eqiup with "HandStone" matches the first key, and Attacked
			// with any value matches the ThrowWeapon key.
			TutorialStep step = m_IndependentSteps.FirstOrDefault(kvp => kvp.Key.Type == evt.Type && (string.IsNullOrEmpty(kvp.Key.Value) || kvp.Key.Value == evt.Value)).Value;
			bool shown;
			if (step != null && Data.IndependentStepsProgress.TryGetValue(step.Name, out shown) && !shown && !m_IndependentStepInProgress)
			{
				// Marked as shown before starting it, so each independent step appears at most
				// once per saved progress; SetDirty is then called so that change is synced.
				Data.IndependentStepsProgress[step.Name] = true;
				StartIndependentStep(step, 8f);
				SetDirty(null);
			}
		}

		/// <summary>
		/// Callable from any copy; the authority's NotifyEventCmdHandler turns the command back
		/// into an event for AuthNotifyEvent.
		/// </summary>
		public void CmdNotifyEvent(TutorialEvent evt)
		{
			SendCommand(new NotifyTutorialCmd
			{
				Type = evt.Type,
				Value = evt.Value
			});
		}

		private void NotifyEventCmdHandler(NotifyTutorialCmd cmd)
		{
			AuthNotifyEvent(new TutorialEvent(cmd.Type, cmd.Value));
		}

		private void OnSlotChanged(int _slot)
		{
			if (isActiveAndEnabled)
			{
				// Deferred to the end of the frame; each slot change in a frame queues its own
				// InventoryChanged event.
				StartCoroutine(ExecuteOnTheEndOfFrame(() => AuthNotifyEvent(new TutorialEvent(TutorialEventType.InventoryChanged, ""))));
			}
		}

		private void OnItemEquipped(Item item)
		{
			// An unequip sends a null value, which matches only keys with no value; the Eqiup key
			// requires "HandStone", so it never triggers.
			AuthNotifyEvent(new TutorialEvent(TutorialEventType.Eqiup, item != null ? item.id : null));
		}

		/// <summary>
		/// Finishes the tutorial at once: force-completes the quest, tracks the next quest, reveals
		/// tiles within radius 3 of the start tile, fills satiety and grants the Map, Build and
		/// Sprint skills if they are missing.
		/// </summary>
		public void OnTutorialSkipped()
		{
			Player.QuestSystem.ForceCompleteQuest(TUTORIAL_QUEST_ID, Player.UID);
			Player.QuestSystem.Track("IRIS816Flight");
			Index startIndex = Locator.World.GetIndexByTileId("Start-2");
			Locator.ObjectCreator.MapController.OpenTilesByRadius(UID, startIndex, 3);
			Player.satiety.value = Player.satietyMax.value;
			if (!Player.Skills.Learned("Map"))
			{
				Player.Skills.AuthAddSkill("Map", 1);
			}
			if (!Player.Skills.Learned("Build"))
			{
				Player.Skills.AuthAddSkill("Build", 1);
			}
			if (!Player.Skills.Learned("Sprint"))
			{
				Player.Skills.AuthAddSkill("Sprint", 1);
			}
			Player.MindSystem.Think("AfterCrash", true, false, null);
		}

		public void OnTutorialStarted()
		{
			Player.QuestSystem.NotifyEvent(new QuestEvent.Custom("Main_tutor"));
			Player.QuestSystem.Track(TUTORIAL_QUEST_ID);
			Player.MindSystem.Think("AfterCrash", true, false, null);
			// Starts the tutorial at three quarters of maximum satiety; for example, a max of 100
			// gives 75.
			Player.satiety.value = Player.satietyMax.value * 3f / 4f;
		}

		private void OnTutorialQuestStepUpdated(string _questId, string _stepId)
		{
			AuthUpdateTutorialSteps();
		}

		private void OnQuestTracked(string _questId)
		{
			AuthUpdateTutorialSteps();
		}

		/// <summary>
		/// Re-syncs nodes with quest state. While the tutorial is tracked it ends any independent
		/// step timer, runs the side effects of the latest step and starts that step's node if it
		/// is not already running. Otherwise it clears CurrentStep and resets the tutorial's latest
		/// node so it restarts from the beginning once tracked again.
		/// </summary>
		private void AuthUpdateTutorialSteps()
		{
			if (!HasAuthority)
			{
				return;
			}
			Quest trackedQuest = Player.QuestSystem.TrackedQuest;
			if (trackedQuest?.ID == TUTORIAL_QUEST_ID)
			{
				m_IndependentStepInProgress = false;
				if (trackedQuest.GetProgress(null).Last().ID == "TPackBuildings"
					&& Player.Buildings.ShelterInfo != null && Player.Buildings.ShelterInfo.IsPacked
					&& Player.Buildings.WorkshopInfo != null && Player.Buildings.WorkshopInfo.IsPacked)
				{
					// Handles a player who packed both buildings before this step became current;
					// otherwise the step would wait for another packup event.
					Player.QuestSystem.NotifyEvent(new QuestEvent.Custom("PackupBuildings"));
				}
				if (trackedQuest.GetProgress(null).Last().ID == "TFindHome")
				{
					Locator.ObjectCreator.MapController.OpenTile(UID, new[] { Locator.World.GetIndexByTileId("HomeTutorial") });
					Player.MindSystem.Think("HomeTutorial", true, false, null);
				}
				TutorialNodeAbstract node;
				if (m_TutorialNodes.TryGetValue(trackedQuest.GetProgress(null).Last().ID, out node))
				{
					if (!node.Active)
					{
						node.StartNode();
					}
				}
				else
				{
					// A progress step with no node, such as one outside m_TutorialNodes, hides any
					// current step and its highlights.
					CurrentStep = null;
				}
				return;
			}
			CurrentStep = null;
			TutorialNodeAbstract activeNode;
			if (Player.QuestSystem.GetQuestById(TUTORIAL_QUEST_ID) != null
				&& Player.QuestSystem.GetQuestById(TUTORIAL_QUEST_ID).GetProgress(null).Count != 0
				&& m_TutorialNodes.TryGetValue(Player.QuestSystem.GetQuestById(TUTORIAL_QUEST_ID).GetProgress(null).Last().ID, out activeNode)
				&& activeNode.Active)
			{
				activeNode.ResetNode();
			}
		}

		private void StartIndependentStep(TutorialStep step, float lifetime)
		{
			// CurrentStep is set first; the assignment inside StartNode is then a no-op thanks to
			// the equality check in the setter.
			CurrentStep = step;
			CurrentStep.StartNode();
			m_IndependentStepInProgress = true;
			m_Lifetime = lifetime;
		}

		/// <summary>
		/// Runs the action after the current frame finishes rendering; StartCoroutine here requires
		/// the component to be active and enabled.
		/// </summary>
		private IEnumerator ExecuteOnTheEndOfFrame(Action action)
		{
			yield return new WaitForEndOfFrame();
			action();
		}
	}
}

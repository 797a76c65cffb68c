/*
 * Shows the "Shelter" skill tree in a window and lets the player learn skills from it. OnInit
 * finds that tree and creates one SkillBranchUI per branch under the layout. It then subscribes to
 * the branches' select, submit and header-hover events and to the description panel's learn and
 * cancel events. SetObjectUID, once initialised, stores the object UID and hooks the window's open
 * and close events. Opening refreshes the view and registers the mappings; closing calls
 * CmdCloseCurrentBuilding and unregisters them. Learning runs as a coroutine that fills the
 * selected skill's bar over the description's learn time while selection is locked, then upgrades
 * the skill and refreshes the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class TrainingTerminalWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
	{
		[Header("References")]
		[SerializeField]
		private SkillDescription m_SkillDescription;

		[SerializeField]
		private RectTransform m_SkillBranchLayout;

		/// <summary>
		/// Each row is bright when its sibling index plus one is no greater than the shelter level
		/// (see UpdateView).
		/// </summary>
		[SerializeField]
		private Text[] m_Rows;

		[SerializeField]
		private Text m_LevelText;

		[SerializeField]
		private KeyHint m_SelectHint;

		[SerializeField]
		private KeyHint m_BackHint;

		[Header("Main shelter window root")]
		[SerializeField]
		private GameObject m_MainRoot;

		[Header("Prefabs")]
		[SerializeField]
		private SkillBranchUI m_SkillBranchPrefab;

		private SimpleWindow m_Window;

		private List<SkillBranchUI> m_Branches = new List<SkillBranchUI>();

		/// <summary>
		/// OnInit looks up the tree with this id and throws if none matches.
		/// </summary>
		private const string SkillTreeID = "Shelter";

		private MappingSet m_BackMappings;

		/// <summary>
		/// Set in OnSkillSelected; the learn coroutine fills and locks this selectable and later
		/// re-selects it.
		/// </summary>
		private SkillSelectable m_LastSkillSelectable;

		/// <summary>
		/// Stops a second learn from starting while one is still filling.
		/// </summary>
		private bool m_LearnProcessActive;

		public SimpleWindow Window
		{
			get
			{
				if (m_Window != null)
				{
					return m_Window;
				}
				return m_Window = GetComponent<SimpleWindow>();
			}
		}

		public KeyValueStorage.UID ObjectUID { get; private set; }

		private PlayerSkills Skills
		{
			get
			{
				// Returns null before initialisation instead of reading the player.
				if (!Initialized)
				{
					return null;
				}
				return base.Player.Skills;
			}
		}

		protected override void OnInit()
		{
			SkillTree skillTree = Skills.SkillStorage.trees.FirstOrDefault((SkillTree t) => t.id == SkillTreeID);
			if (skillTree == null)
			{
				// A missing tree ends OnInit here, before hints, branches and mappings are set up.
				throw new NullReferenceException("Cant find skill tree with id Shelter");
			}
			m_SelectHint.Init(base.MappingController);
			m_BackHint.Init(base.MappingController);
			foreach (SkillBranch item in skillTree)
			{
				SkillBranchUI skillBranchUI = UnityEngine.Object.Instantiate<SkillBranchUI>(m_SkillBranchPrefab);
				skillBranchUI.Init(m_SkillBranchLayout, item, base.Player);
				skillBranchUI.Submitted += OnSkillSubmitted;
				skillBranchUI.Selected += OnSkillSelected;
				skillBranchUI.HeaderCursorEntered += OnBranchHeaderCursorEntered;
				m_Branches.Add(skillBranchUI);
			}
			m_SkillDescription.Init(base.Player, base.MappingController, Locator, base.PlayerUIRoot);
			m_SkillDescription.LearnButtonSubmitted += LearnSkill;
			m_SkillDescription.Canceled += OnSkillLearnCanceled;
			// Back closes the window only on key down and only while selection is not locked, so a
			// learn in progress is not cut short by closing.
			Action<InputKeyActionType> action = delegate(InputKeyActionType type)
			{
				if (type == InputKeyActionType.Down)
				{
					if (!base.Root.BlockMoveSelection)
					{
						Window.Close();
					}
				}
			};
			m_BackMappings = new MappingSet("ShelterTabController_Back", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Back,
					action
				}
			});
		}

		/// <summary>
		/// Does nothing before initialisation; after it, the UID is stored and the window's open
		/// and close events are hooked.
		/// </summary>
		public virtual void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			if (Initialized)
			{
				ObjectUID = objectUID;
				if (Window != null)
				{
					Window.Opened += OnWindowOpened;
					Window.Closed += OnWindowClosed;
				}
			}
		}

		protected override void OnUninit()
		{
			base.OnUninit();
			foreach (SkillBranchUI branch in m_Branches)
			{
				branch.UnInit();
				branch.Submitted -= OnSkillSubmitted;
				branch.Selected -= OnSkillSelected;
				branch.HeaderCursorEntered -= OnBranchHeaderCursorEntered;
			}
			m_SkillDescription.LearnButtonSubmitted -= LearnSkill;
			m_SkillDescription.Canceled -= OnSkillLearnCanceled;
		}

		private void OnSkillLearnSubmitted(Skill s, SkillBranch b)
		{
			base.Player.Skills.AuthUpgradeSkill(s, b.type);
			UpdateView();
			m_SkillDescription.Refresh(SkillDescriptionState.Skill, base.Player, m_LastSkillSelectable, b);
			// Focus returns to the skill once it reaches its maximum level or the branch has no
			// points left; otherwise focus stays where it is.
			if (base.Player.Skills.SkillLevel(s) == s.levels || (int)base.Player.Experience.Get(b.type).Points == 0)
			{
				m_LastSkillSelectable.Select(playSound: false);
			}
		}

		private void OnSkillLearnCanceled(SkillDescriptionState state)
		{
			if (state == SkillDescriptionState.Skill)
			{
				m_LastSkillSelectable.Select(playSound: false);
			}
		}

		protected void OnWindowOpened()
		{
			if (Initialized)
			{
				m_SkillDescription.gameObject.SetActive(false);
				UpdateView();
				// Only a gamepad gets an initial focus on the first skill; other devices start
				// with nothing selected.
				if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
				{
					SelectFirst();
				}
				base.MappingController.RegisterMapping(m_BackMappings);
				base.Root.RegisterMapping();
			}
		}

		protected void OnWindowClosed()
		{
			if (Initialized)
			{
				base.Player.Buildings.CmdCloseCurrentBuilding();
				base.MappingController.UnregisterMapping(m_BackMappings);
				base.Root.UnregisterMapping();
			}
		}

		private void UpdateView()
		{
			PlayerBuildingData shelterInfo = base.Player.Buildings.ShelterInfo;
			if (shelterInfo == null)
			{
				throw new NullReferenceException();
			}
			m_LevelText.text = shelterInfo.Level.ToString();
			Text[] rows = m_Rows;
			foreach (Text t in rows)
			{
				Color white = Color.white;
				// For example, at level 2 the rows at sibling indexes 0 and 1 are opaque, and
				// index 2 onward are drawn at 15% alpha.
				white.a = ((t.transform.GetSiblingIndex() + 1 <= shelterInfo.Level) ? 1f : 0.15f);
				t.color = white;
			}
			foreach (SkillBranchUI branch in m_Branches)
			{
				branch.UpdateBranch();
			}
		}

		private void OnSkillSelected(CustomSelectable s, SkillBranch branch)
		{
			if (!base.Root.BlockMoveSelection)
			{
				m_LastSkillSelectable = s as SkillSelectable;
				m_SkillDescription.Refresh(SkillDescriptionState.Skill, base.Player, m_LastSkillSelectable, branch);
			}
		}

		private void OnSkillSubmitted(CustomSelectable s, SkillBranch branch)
		{
			// With zero points nothing is learned, but the description panel is still shown.
			if ((int)base.Player.Experience.Get(branch.type).Points > 0)
			{
				LearnSkill(s, branch);
			}
			m_SkillDescription.gameObject.SetActive(true);
		}

		private void OnBranchHeaderCursorEntered(SkillBranchUI branchUI)
		{
			if (!base.Root.BlockMoveSelection)
			{
				m_SkillDescription.Refresh(SkillDescriptionState.BranchHeader, base.Player, null, branchUI.Branch);
			}
		}

		private void LearnSkill(CustomSelectable s, SkillBranch b)
		{
			StartCoroutine(LearnButtonSubmit(s, b));
		}

		private IEnumerator LearnButtonSubmit(CustomSelectable s, SkillBranch b)
		{
			// If a learn is already running, this coroutine ends at once.
			if (!m_LearnProcessActive)
			{
				m_LearnProcessActive = true;
				float time = 0f;
				m_LastSkillSelectable.Fill.fillAmount = 0f;
				Singleton<AudioSystem>.GetInstance().PlayOverlaySound("drum", false);
				base.Root.BlockMoveSelection = true;
				m_LastSkillSelectable.Interactable = false;
				// With a LearnTime of 2 s the bar fills over about 2 s of scaled time, and it
				// snaps to full once the ratio passes 0.975, i.e. after 1.95 s.
				while (time <= m_SkillDescription.LearnTime)
				{
					float fillAmount = time / m_SkillDescription.LearnTime;
					if (fillAmount > 0.975f)
					{
						fillAmount = 1f;
					}
					m_LastSkillSelectable.Fill.fillAmount = fillAmount;
					time += Time.deltaTime;
					yield return null;
				}
				// The upgraded skill comes from s, while the fill and interactable changes apply
				// to m_LastSkillSelectable.
				OnSkillLearnSubmitted((s as SkillSelectable).Skill, b);
				m_LastSkillSelectable.Interactable = true;
				m_LastSkillSelectable.Fill.fillAmount = 0f;
				base.Root.BlockMoveSelection = false;
				m_LearnProcessActive = false;
			}
		}

		private void SelectFirst()
		{
			SkillBranchUI skillBranchUI = m_Branches.FirstOrDefault();
			if (!(skillBranchUI == null))
			{
				SkillSelectable skillSelectable = skillBranchUI.FirstOrDefault();
				if (skillSelectable != null)
				{
					skillSelectable.Select(playSound: false);
				}
			}
		}

		protected override void OnUpdate()
		{
		}

		protected override void WasSelected(CustomSelectable selectable)
		{
			// Non-skill selectables inside a branch show that branch's header description; skill
			// selectables are handled by OnSkillSelected.
			if (!(selectable == null) && !(selectable is SkillSelectable) && selectable.GetComponentInParent<SkillBranchUI>() != null)
			{
				SkillBranchUI componentInParent = selectable.GetComponentInParent<SkillBranchUI>();
				m_SkillDescription.Refresh(SkillDescriptionState.BranchHeader, base.Player, null, componentInParent.Branch);
			}
		}
	}
}

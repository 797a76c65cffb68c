/*
 * Runs the door quest window. Each time the window opens, it checks the six find tasks of the door
 * quest and updates every key box. It then either shows how many keys remain or switches all
 * visuals to the unlocked color. The unlock button is enabled only when all six tasks are done.
 * SetObjectUID must be called first to resolve the gates terminal that the button opens. Input
 * mapping is registered on open and unregistered on close.
 */
using SideQuest11;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class TheDoorQuestPanelWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
	{
		[SerializeField]
		private Color m_UnlockedColor;
		[SerializeField]
		private Color m_LockedColor;

		[SerializeField]
		private Image[] m_Gradients;
		[SerializeField]
		private OutlineSelectable m_UnlockDoorButton;
		[SerializeField]
		private Text m_NeededKeysCountText;
		[SerializeField]
		private KeyHint[] m_Hints;
		[SerializeField]
		private TheDoorQuestBox[] m_Boxes;

		public KeyValueStorage.UID ObjectUID
		{
			get;
			private set;
		}

		private IWindow Window
		{
			get
			{
				if (m_Window == null)
				{
					m_Window = GetComponent<IWindow>();
				}
				return m_Window;
			}
		}

		private IWindow m_Window;

		private GatesTerminal m_Gates;

		private int m_FoundedKeysCount;

		/// <summary>
		/// Hints receive the mapping controller here, and the window and button handlers added here
		/// are removed in OnUninit.
		/// </summary>
		protected override void OnInit()
		{
			Window.Opened += OnWindowOpened;
			Window.Closed += OnWindowClosed;
			KeyHint[] hints = m_Hints;
			for (int i = 0; i < hints.Length; i++)
			{
				hints[i].Init(MappingController);
			}
			m_UnlockDoorButton.Submited += OnUnlockDoorSubmited;
		}

		protected override void OnUninit()
		{
			Window.Opened -= OnWindowOpened;
			Window.Closed -= OnWindowClosed;
			m_UnlockDoorButton.Submited -= OnUnlockDoorSubmited;
		}

		protected override void OnUpdate()
		{
		}

		private void OnWindowOpened()
		{
			m_FoundedKeysCount = 0;
			// Seeding with the world seed gives each box the same number on every open in a given
			// world. Next(10, 99) yields 10 to 98.
			System.Random random = new System.Random(Locator.World.Seed);
			// m_Boxes must hold at least six entries; box i maps to task S11Find(i + 1).
			for (int i = 0; i < 6; i++)
			{
				if (Locator.QuestSystem.IsTaskCompleted("S11TheDoor", "S11Find" + (i + 1)))
				{
					m_Boxes[i].Toggle(true);
					m_FoundedKeysCount++;
				}
				else
				{
					m_Boxes[i].Toggle(false);
				}
				m_Boxes[i].SetKey(random.Next(10, 99));
			}
			if (m_FoundedKeysCount != 6)
			{
				// The remaining count becomes part of the lookup key, so two keys found gives
				// S11Find4_info.
				m_NeededKeysCountText.text = string.Format("Quest:S11TheDoor:S11Find{0}_info", 6 - m_FoundedKeysCount).T().ToUpper();
				Image[] gradients = m_Gradients;
				foreach (Image image in gradients)
				{
					image.color = m_LockedColor;
				}
				m_NeededKeysCountText.gameObject.SetActive(true);
			}
			else
			{
				m_NeededKeysCountText.gameObject.SetActive(false);
				Image[] gradients = m_Gradients;
				foreach (Image image2 in gradients)
				{
					image2.color = m_UnlockedColor;
				}
				TheDoorQuestBox[] boxes = m_Boxes;
				foreach (TheDoorQuestBox theDoorQuestBox in boxes)
				{
					theDoorQuestBox.SetUnlockedColor(m_UnlockedColor);
				}
			}
			m_UnlockDoorButton.Interactable = CanOpenDoor();
			Root.RegisterMapping();
		}

		private void OnWindowClosed()
		{
			Root.UnregisterMapping();
		}

		private void OnUnlockDoorSubmited(CustomSelectable a)
		{
			// m_Gates comes from SetObjectUID, and the window closes right after the gates open.
			m_Gates.Open();
			Window.Close();
		}

		public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			ObjectUID = objectUID;
			m_Gates = Locator.ObjectCreator.Get<GatesTerminal>(objectUID);
		}

		private bool CanOpenDoor()
		{
			// Queries tasks 1 to 6 directly instead of reusing m_FoundedKeysCount.
			return Enumerable.All(Enumerable.Range(1, 6), (int i) => Locator.QuestSystem.IsTaskCompleted("S11TheDoor", "S11Find" + i));
		}

		protected override void WasSelected(CustomSelectable s)
		{
		}
	}
}

/*
 * Runs the window for a creature object that the player can name and configure. On open, it shows
 * a picture and info text chosen by the creature's id, fills the name field with the player's
 * current creature name, and captures Player.Creatures for later commands. While the name field is
 * being edited, a mapping set captures input: Back, Accept and Chat end editing, and every other
 * listed action is bound to a no-op, so typing does not trigger game actions. The toggle sends a
 * friendly-fire command. OK closes the window and renames the creature. Closing also renames the
 * creature whenever the field is not empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class TamingWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
	{
		public KeyValueStorage.UID ObjectUID { get; private set; }

		private IWindow Window
		{
			get
			{
				// Looks up the IWindow on first use and caches it.
				if (this.m_Window == null)
				{
					this.m_Window = base.GetComponent<IWindow>();
				}
				return this.m_Window;
			}
		}

		[SerializeField]
		[Header("References")]
		private Toggle m_Toggle;

		[SerializeField]
		private InputField m_InputField;

		[SerializeField]
		private OutlineSelectable m_InputFieldSelectable;

		[SerializeField]
		private OutlineSelectable m_OkButton;

		[SerializeField]
		private Image m_InputFieldIcon;

		[SerializeField]
		private Image m_CreatureImage;

		[SerializeField]
		private Text m_CreautureInfo;

		[SerializeField]
		private KeyHint[] m_Hints;

		[SerializeField]
		[Header("Data")]
		private Sprite m_DeerImage;

		[SerializeField]
		private Sprite m_Deer2Image;

		[SerializeField]
		private Sprite m_WolfImage;

		[SerializeField]
		private Sprite m_Wolf2Image;

		/// <summary>
		/// Registered only while the name field is being edited, and unregistered when editing
		/// ends, when the window closes, or at uninit.
		/// </summary>
		private MappingSet m_InputFieldMappings;

		private Creature m_Creature;

		private IWindow m_Window;

		/// <summary>
		/// Captured in OnWindowOpened and used by the toggle and OK handlers.
		/// </summary>
		private PlayerCreatures Creatures;

		public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			this.ObjectUID = objectUID;
			// Resolves the creature from the UID. OnWindowOpened reads its id, and OnOkSubmit
			// checks it for null.
			this.m_Creature = Locator.ObjectCreator.Get<Creature>(this.ObjectUID);
		}

		protected override void OnInit()
		{
			base.OnInit();
			KeyHint[] hints = this.m_Hints;
			for (int i = 0; i < hints.Length; i++)
			{
				hints[i].Init(this.MappingController);
			}
			this.m_Toggle.Switched += new Action<bool>(this.OnToggleSwitched);
			this.Window.Opened += new Action(this.OnWindowOpened);
			this.Window.Closed += new Action(this.OnWindowClosed);
			this.m_InputFieldSelectable.Submited += new Action<CustomSelectable>(this.OnInputFieldSubmited);
			this.m_InputFieldSelectable.Selected += new Action<CustomSelectable>(this.OnInputFieldSelected);
			this.m_InputFieldSelectable.Deselected += new Action<CustomSelectable>(this.OnInputFieldDeselected);
			this.m_OkButton.Submited += new Action<CustomSelectable>(this.OnOkSubmit);
			this.m_InputField.onValueChanged.AddListener(new UnityAction<string>(this.OnInputValueChanged));
			// m_EmptyCallback is set by its field initializer at construction, so it already holds
			// the no-op when this dictionary is built.
			this.m_InputFieldMappings = new MappingSet("Sign_InputField", new Dictionary<InputAction, System.Action<InputKeyActionType>>
			{
				{
					InputAction.Back,
					new System.Action<InputKeyActionType>(this.OnInputBack)
				},
				{
					InputAction.Accept,
					new System.Action<InputKeyActionType>(this.OnInputAccept)
				},
				{
					InputAction.Chat,
					new System.Action<InputKeyActionType>(this.OnInputAccept)
				},
				{
					InputAction.Up,
					this.m_EmptyCallback
				},
				{
					InputAction.Down,
					this.m_EmptyCallback
				},
				{
					InputAction.Left,
					this.m_EmptyCallback
				},
				{
					InputAction.Right,
					this.m_EmptyCallback
				},
				{
					InputAction.AltLeft,
					this.m_EmptyCallback
				},
				{
					InputAction.AltRight,
					this.m_EmptyCallback
				},
				{
					InputAction.Drop,
					this.m_EmptyCallback
				},
				{
					InputAction.Use,
					this.m_EmptyCallback
				},
				{
					InputAction.Equipment,
					this.m_EmptyCallback
				},
				{
					InputAction.Build,
					this.m_EmptyCallback
				},
				{
					InputAction.Map,
					this.m_EmptyCallback
				},
				{
					InputAction.Journal,
					this.m_EmptyCallback
				},
				{
					InputAction.PlayerList,
					this.m_EmptyCallback
				},
				{
					InputAction.RotateLeft,
					this.m_EmptyCallback
				},
				{
					InputAction.RotateRight,
					this.m_EmptyCallback
				},
				{
					InputAction.SwapWeapons,
					this.m_EmptyCallback
				},
				{
					InputAction.Sprint,
					this.m_EmptyCallback
				},
				{
					InputAction.OpenInventory,
					this.m_EmptyCallback
				},
				{
					InputAction.MoveToCursor,
					this.m_EmptyCallback
				},
				{
					InputAction.LeftAction,
					this.m_EmptyCallback
				},
				{
					InputAction.RightAction,
					this.m_EmptyCallback
				},
				{
					InputAction.Console,
					this.m_EmptyCallback
				},
				{
					InputAction.LockTarget,
					this.m_EmptyCallback
				},
				{
					InputAction.PickNextTarget,
					this.m_EmptyCallback
				},
				{
					InputAction.ToggleToolBar,
					this.m_EmptyCallback
				},
				{
					InputAction.Attack,
					this.m_EmptyCallback
				},
				{
					InputAction.ToggleInventoryMode,
					this.m_EmptyCallback
				},
				{
					InputAction.RightStickUp,
					this.m_EmptyCallback
				},
				{
					InputAction.RightStickDown,
					this.m_EmptyCallback
				},
				{
					InputAction.RightStickRight,
					this.m_EmptyCallback
				},
				{
					InputAction.RightStickLeft,
					this.m_EmptyCallback
				},
				{
					InputAction.MapLegeng,
					this.m_EmptyCallback
				},
				{
					InputAction.Menu,
					this.m_EmptyCallback
				}
			});
		}

		protected override void OnUninit()
		{
			base.OnUninit();
			// Also unregisters the input mappings, in case the window is torn down while the field
			// is still being edited.
			this.MappingController.UnregisterMapping(this.m_InputFieldMappings);
			this.m_Toggle.Switched -= new Action<bool>(this.OnToggleSwitched);
			this.Window.Opened -= new Action(this.OnWindowOpened);
			this.Window.Closed -= new Action(this.OnWindowClosed);
			this.m_InputFieldSelectable.Submited -= new Action<CustomSelectable>(this.OnInputFieldSubmited);
			this.m_InputFieldSelectable.Selected -= new Action<CustomSelectable>(this.OnInputFieldSelected);
			this.m_InputFieldSelectable.Deselected -= new Action<CustomSelectable>(this.OnInputFieldDeselected);
			this.m_OkButton.Submited -= new Action<CustomSelectable>(this.OnOkSubmit);
			this.m_InputField.onValueChanged.RemoveListener(new UnityAction<string>(this.OnInputValueChanged));
		}

		private void OnWindowOpened()
		{
			// Ids must match exactly. Deer2 and Wolf2 reuse the Deer and Wolf info text with their
			// own sprites. Any other id leaves the previous sprite and text in place.
			if (this.m_Creature.id == "Deer")
			{
				this.m_CreatureImage.sprite = this.m_DeerImage;
				this.m_CreautureInfo.text = "Interface:Tame:DeerInfo".T();
			}
			else if (this.m_Creature.id == "Deer2")
			{
				this.m_CreatureImage.sprite = this.m_Deer2Image;
				this.m_CreautureInfo.text = "Interface:Tame:DeerInfo".T();
			}
			else if (this.m_Creature.id == "Wolf")
			{
				this.m_CreatureImage.sprite = this.m_WolfImage;
				this.m_CreautureInfo.text = "Interface:Tame:WolfInfo".T();
			}
			else if (this.m_Creature.id == "Wolf2")
			{
				this.m_CreatureImage.sprite = this.m_Wolf2Image;
				this.m_CreautureInfo.text = "Interface:Tame:WolfInfo".T();
			}
			this.Root.RegisterMapping();
			this.m_InputFieldIcon.gameObject.SetActive(this.m_InputField.text.Length == 0);
			// Assigning a different value raises onValueChanged, so OnInputValueChanged updates
			// the icon for the new name.
			this.m_InputField.text = this.Player.Creatures.Name;
			this.Creatures = this.Player.Creatures;
		}
		

		private void OnWindowClosed()
		{
			this.Root.UnregisterMapping();
			this.MappingController.UnregisterMapping(this.m_InputFieldMappings);
			// An empty field leaves the creature's name unchanged.
			if (!string.IsNullOrEmpty(this.m_InputField.text))
			{
				this.Player.Creatures.CmdRenameCurrent(this.m_InputField.text);
			}
		}

		protected override void OnUpdate()
		{
		}

		protected override void WasSelected(CustomSelectable s)
		{
		}

		/// <summary>
		/// Submitting the field starts editing: it focuses the input, hides the placeholder icon,
		/// and registers the capturing mappings.
		/// </summary>
		private void OnInputFieldSubmited(CustomSelectable a)
		{
			this.m_InputField.ActivateInputField();
			this.m_InputFieldIcon.gameObject.SetActive(false);
			this.MappingController.RegisterMapping(this.m_InputFieldMappings);
		}

		/// <summary>
		/// The field accepts typing only while its outline selectable is selected.
		/// </summary>
		private void OnInputFieldSelected(CustomSelectable a)
		{
			this.m_InputField.interactable = true;
		}

		private void OnInputFieldDeselected(CustomSelectable a)
		{
			this.m_InputField.interactable = false;
		}

		/// <summary>
		/// Acts on key release only. It unregisters the capture first so that input returns to the
		/// window's other mappings, then ends editing and shows the icon again if the field is
		/// empty.
		/// </summary>
		private void OnInputBack(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Up)
			{
				return;
			}
			this.MappingController.UnregisterMapping(this.m_InputFieldMappings);
			this.m_InputField.DeactivateInputField();
			this.m_InputFieldIcon.gameObject.SetActive(this.m_InputField.text.Length == 0);
		}

		/// <summary>
		/// Bound to both Accept and Chat, and performs the same steps as Back.
		/// </summary>
		private void OnInputAccept(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Up)
			{
				return;
			}
			this.MappingController.UnregisterMapping(this.m_InputFieldMappings);
			this.m_InputField.DeactivateInputField();
			this.m_InputFieldIcon.gameObject.SetActive(this.m_InputField.text.Length == 0);
		}

		/// <summary>
		/// The icon is visible exactly when the field is empty.
		/// </summary>
		private void OnInputValueChanged(string text)
		{
			this.m_InputFieldIcon.gameObject.SetActive(this.m_InputField.text.Length == 0);
		}
		/// <summary>
		/// Shared no-op that swallows every non-editing action in the capture set.
		/// </summary>
		private readonly System.Action<InputKeyActionType> m_EmptyCallback = delegate (InputKeyActionType a)
		{
		};

		private void OnOkSubmit(CustomSelectable a)
		{
			this.Window.Close();
			// Closes the window first, then checks that the creature and its owner's creatures
			// exist before renaming.
			if (this.m_Creature == null || !this.m_Creature.HasOwner || this.m_Creature.Owner.Creatures == null)
			{
				Debug.LogError("Can't tame creature");
			}
			else
			{
				// Uses the object name, not the id, so any name containing "Wolf" (such as a Wolf2
				// object) gives "Wolf", and every other name gives "Deer".
				string text = this.m_Creature.name.Contains("Wolf") ? "Wolf" : "Deer";
				// With an empty field, the default is the owner's Character text plus "'s " and
				// the kind. For example, a Character value Hunter with a wolf gives "Hunter's
				// Wolf".
				this.Creatures.CmdRenameCurrent((string.IsNullOrEmpty(this.m_InputField.text) ? (this.m_Creature.Owner.Character.ToString() + "'s " + text) : this.m_InputField.text));
			}
		}

		/// <summary>
		/// Sends the toggle state as the creatures' friendly-fire flag through the instance
		/// captured on open.
		/// </summary>
		private void OnToggleSwitched(bool isOn)
		{
			PlayerCreatures creatures = this.Creatures;
			Transport.SetCreatureFriendlyFireCmd setCreatureFriendlyFireCmd = new Transport.SetCreatureFriendlyFireCmd();
			setCreatureFriendlyFireCmd.FriendlyFire = isOn;
			creatures.SendCommand<Transport.SetCreatureFriendlyFireCmd>(setCreatureFriendlyFireCmd);
		}
	}
}

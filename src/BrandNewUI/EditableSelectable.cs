/*
 * An OutlineSelectable wrapping a text InputField, with two stages. Selecting it only makes the
 * field interactable. Submitting activates editing and registers a mapping set for typing. Editing
 * ends on key-down of Back, Accept or Chat, or on a left click outside the rect when
 * m_AcceptOnClickOutside is set. Each of these unregisters the mappings, deactivates the field,
 * and then raises BackPressed or Accepted. Init must run before the first submit, because it
 * stores the controller and builds the mappings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class EditableSelectable : OutlineSelectable
	{
		[SerializeField, Header("References")] private InputField m_InputField;
		[SerializeField] private Text m_HintText;

		/// <summary>
		/// Copied into the field's characterLimit in Init; changing it later has no effect on the
		/// field.
		/// </summary>
		[SerializeField, Header("Data")] private int m_LetterLimit = 100;
		[SerializeField] private bool m_AcceptOnClickOutside = true;

		public event Action<string> InputValueChanged = a => { };
		public event Action Accepted = () => { };
		public event Action BackPressed = () => { };

		/// <summary>
		/// One shared no-op handler, reused for every action mapped to do nothing.
		/// </summary>
		private readonly Action<InputKeyActionType> m_EmptyCallback = a => { };
		private MappingSet m_InputFieldMappings;
		private MappingController m_MappingController;

		public string Text
		{
			get { return m_InputField.text; }
			set { m_InputField.text = value; }
		}

		public string Hint
		{
			get { return m_HintText.text; }
			set { m_HintText.text = value; }
		}

		public InputField.ContentType ContentType
		{
			get { return m_InputField.contentType; }
			set
			{
				m_InputField.contentType = value;
				// ForceLabelUpdate redraws the label so a new content type, such as password
				// masking, shows immediately.
				m_InputField.ForceLabelUpdate();
			}
		}

		private RectTransform m_Rect;

		/// <summary>
		/// Fetched lazily and cached; it is used only for the click-outside test.
		/// </summary>
		private RectTransform Rect
		{
			get
			{
				if (m_Rect == null)
					m_Rect = transform as RectTransform;

				return m_Rect;
			}
		}

		public void Init(MappingController mappingController)
		{
			m_MappingController = mappingController;

			m_InputField.characterLimit = m_LetterLimit;

			// Apart from Back, Accept, Chat and LeftAction, every listed action gets the empty
			// callback, so pressing those keys while this set is registered runs nothing from it.
			m_InputFieldMappings = new MappingSet("InputField",
				new Callbacks()
				{
					{ InputAction.Back, OnInputBack },
					{ InputAction.Accept, OnInputAccept },
					{ InputAction.Chat, OnInputAccept },
					{ InputAction.LeftAction, OnInputLeftAction },


					{ InputAction.Up, m_EmptyCallback },
					{ InputAction.Down, m_EmptyCallback },
					{ InputAction.Left, m_EmptyCallback },
					{ InputAction.Right, m_EmptyCallback },
					{ InputAction.AltLeft, m_EmptyCallback },
					{ InputAction.AltRight, m_EmptyCallback },
					{ InputAction.Drop, m_EmptyCallback },
					{ InputAction.Use, m_EmptyCallback },
					{ InputAction.Equipment, m_EmptyCallback },
					{ InputAction.Build, m_EmptyCallback },
					{ InputAction.Map, m_EmptyCallback },
					{ InputAction.Journal, m_EmptyCallback },
					{ InputAction.PlayerList, m_EmptyCallback },
					{ InputAction.RotateLeft, m_EmptyCallback },
					{ InputAction.RotateRight, m_EmptyCallback },
					{ InputAction.SwapWeapons, m_EmptyCallback },
					{ InputAction.Sprint, m_EmptyCallback },
					{ InputAction.OpenInventory, m_EmptyCallback },
					{ InputAction.MoveToCursor, m_EmptyCallback },
					{ InputAction.RightAction, m_EmptyCallback },
					{ InputAction.Console, m_EmptyCallback },
					{ InputAction.LockTarget, m_EmptyCallback },
					{ InputAction.PickNextTarget, m_EmptyCallback },
					{ InputAction.ToggleToolBar, m_EmptyCallback },
					{ InputAction.Attack, m_EmptyCallback },
					{ InputAction.ToggleInventoryMode, m_EmptyCallback },
					{ InputAction.RightStickUp, m_EmptyCallback },
					{ InputAction.RightStickDown, m_EmptyCallback },
					{ InputAction.RightStickRight, m_EmptyCallback },
					{ InputAction.RightStickLeft, m_EmptyCallback },
					{ InputAction.MapLegeng, m_EmptyCallback },
					{ InputAction.Menu, m_EmptyCallback },
				});
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			m_InputField.onValueChanged.AddListener(OnInputValueChanged);
			// Raises InputValueChanged once with the current text, so listeners get the starting
			// value on every enable.
			OnInputValueChanged(m_InputField.text);

			// Added on each enable and removed in OnDisable, which keeps one subscription per
			// handler.
			Submited += OnInputFieldSubmited;
			Selected += OnInputFieldSelected;
			Deselected += OnInputFieldDeselected;
		}

		private void OnDisable()
		{
			m_InputField.onValueChanged.RemoveListener(OnInputValueChanged);
			Submited -= OnInputFieldSubmited;
			Selected -= OnInputFieldSelected;
			Deselected -= OnInputFieldDeselected;
		}

		private void OnInputValueChanged(string text)
		{
			InputValueChanged(text);
		}

		private void OnInputFieldSubmited(CustomSelectable a)
		{
			// The field is activated and the typing mappings are registered together; OnInputBack
			// and OnInputAccept undo both.
			m_InputField.ActivateInputField();
			m_MappingController.RegisterMapping(m_InputFieldMappings);
		}

		private void OnInputFieldSelected(CustomSelectable a)
		{
			m_InputField.interactable = true;
		}

		private void OnInputFieldDeselected(CustomSelectable a)
		{
			m_InputField.interactable = false;
		}

		private void OnInputBack(InputKeyActionType type)
		{
			// Only key-down ends editing; other key states are ignored.
			if (type != InputKeyActionType.Down)
				return;

			m_MappingController.UnregisterMapping(m_InputFieldMappings);
			m_InputField.DeactivateInputField();

			BackPressed();
		}

		private void OnInputAccept(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
				return;

			m_MappingController.UnregisterMapping(m_InputFieldMappings);
			m_InputField.DeactivateInputField();

			Accepted();
		}

		private void OnInputLeftAction(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
				return;

			// A click inside the field's rect keeps editing going. A click outside accepts, unless
			// m_AcceptOnClickOutside is off.
			if (!RectTransformUtility.RectangleContainsScreenPoint(Rect, Input.mousePosition) && m_AcceptOnClickOutside)
				OnInputAccept(type);
		}
	}
}

/*
 * Runs one option row that rebinds a key. Submit turns on detection, and Update then checks every
 * keyboard key code each frame and stores the first one pressed into the KeyOption. While
 * detection is on, a blocking MappingSet is registered with the root's MappingController. It maps
 * nearly every InputAction to a handler that does nothing, and Back to cancelling detection. All
 * the side effects of starting and stopping detection live in the Detecting setter, and losing
 * selection also stops detection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class KeyOptionLine : OptionLine
	{
		/// <summary>
		/// Backing field only; write through Detecting so the mapping registration stays in step.
		/// </summary>
		private bool _detecting;

		[SerializeField]
		private Text keyCodeText;

		[SerializeField]
		private Image m_OutlineImage;

        [SerializeField]
        private Image m_BackgroundImage;
		
		/// <summary>
		/// The setter acts only when the value changes, so each RegisterMapping is matched by
		/// exactly one UnregisterMapping.
		/// </summary>
		private bool Detecting
		{
			get
			{
				return this._detecting;
			}
			set
			{
				if (this._detecting != value)
				{
					this._detecting = value;
				    // While detecting, the background image does not take pointer raycasts.
				    m_BackgroundImage.raycastTarget = !this._detecting;
                    this.UpdateAppearance();
					if (this._detecting)
					{
						this.Root.MappingController.RegisterMapping(this.m_BlockAllMappings);
						return;
					}
					this.Root.MappingController.UnregisterMapping(this.m_BlockAllMappings);
				}
			}
		}

		/// <summary>
		/// Init accepts only a KeyOption, so this cast succeeds once Init has run.
		/// </summary>
		private new KeyOption Option
		{
			get
			{
				return base.Option as KeyOption;
			}
		}

		/// <summary>
		/// A single shared handler that does nothing; while the blocking set is registered, the
		/// actions mapped to it trigger nothing.
		/// </summary>
		private Action<InputKeyActionType> m_EmptyAction = new Action<InputKeyActionType>(delegate(InputKeyActionType a)
		{
		} );

		/// <summary>
		/// Built in Init, so Init must run before Submit; before that the setter would register a
		/// null set.
		/// </summary>
		private MappingSet m_BlockAllMappings;

		public void Init(KeyOption option)
		{
			base.Init(option);
			// Back is the only action here with a real handler; every other listed action goes to
			// m_EmptyAction.
			this.m_BlockAllMappings = new MappingSet("KeyOptionLine_BlockAll", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Back,
					new Action<InputKeyActionType>(this.OnBack)
				},
				{
					InputAction.Up,
					this.m_EmptyAction
				},
				{
					InputAction.Down,
					this.m_EmptyAction
				},
				{
					InputAction.Left,
					this.m_EmptyAction
				},
				{
					InputAction.Right,
					this.m_EmptyAction
				},
				{
					InputAction.Use,
					this.m_EmptyAction
				},
				{
					InputAction.Equipment,
					this.m_EmptyAction
				},
				{
					InputAction.Build,
					this.m_EmptyAction
				},
				{
					InputAction.Map,
					this.m_EmptyAction
				},
				{
					InputAction.Journal,
					this.m_EmptyAction
				},
				{
					InputAction.Chat,
					this.m_EmptyAction
				},
				{
					InputAction.PlayerList,
					this.m_EmptyAction
				},
				{
					InputAction.RotateLeft,
					this.m_EmptyAction
				},
				{
					InputAction.RotateRight,
					this.m_EmptyAction
				},
				{
					InputAction.SwapWeapons,
					this.m_EmptyAction
				},
				{
					InputAction.Sprint,
					this.m_EmptyAction
				},
				{
					InputAction.OpenInventory,
					this.m_EmptyAction
				},
				{
					InputAction.MoveToCursor,
					this.m_EmptyAction
				},
				{
					InputAction.LeftAction,
					this.m_EmptyAction
				},
				{
					InputAction.RightAction,
					this.m_EmptyAction
				},
				{
					InputAction.Console,
					this.m_EmptyAction
				},
				{
					InputAction.Drop,
					this.m_EmptyAction
				},
				{
					InputAction.LockTarget,
					this.m_EmptyAction
				},
				{
					InputAction.PickNextTarget,
					this.m_EmptyAction
				},
				{
					InputAction.AltLeft,
					this.m_EmptyAction
				},
				{
					InputAction.AltRight,
					this.m_EmptyAction
				},
				{
					InputAction.Accept,
					this.m_EmptyAction
				},
				{
					InputAction.ToggleToolBar,
					this.m_EmptyAction
				},
				{
					InputAction.Attack,
					this.m_EmptyAction
				},
				{
					InputAction.ToggleInventoryMode,
					this.m_EmptyAction
				},
				{
					InputAction.RightStickUp,
					this.m_EmptyAction
				},
				{
					InputAction.RightStickDown,
					this.m_EmptyAction
				},
				{
					InputAction.RightStickLeft,
					this.m_EmptyAction
				},
				{
					InputAction.RightStickRight,
					this.m_EmptyAction
				},
				{
					InputAction.MapLegeng,
					this.m_EmptyAction
				},
				{
					InputAction.Menu,
					this.m_EmptyAction
				},
				{
					InputAction.QuickAction,
					this.m_EmptyAction
				},
				{
					InputAction.Slot1,
					this.m_EmptyAction
				},
				{
					InputAction.Slot2,
					this.m_EmptyAction
				},
				{
					InputAction.Slot3,
					this.m_EmptyAction
				},
				{
					InputAction.Slot4,
					this.m_EmptyAction
				},
				{
					InputAction.Slot5,
					this.m_EmptyAction
				},
				{
					InputAction.Slot6,
					this.m_EmptyAction
				},
				{
					InputAction.Slot7,
					this.m_EmptyAction
				},
				{
					InputAction.Slot8,
					this.m_EmptyAction
				},
				{
					InputAction.Slot9,
					this.m_EmptyAction
				},
				{
					InputAction.Slot10,
					this.m_EmptyAction
				}
			});
		}

		/// <summary>
		/// Cancels for any InputKeyActionType, unlike OnLeft and OnRight in OptionLine, which act
		/// only on Down.
		/// </summary>
		private void OnBack(InputKeyActionType type)
		{
			this.CancelDetecting();
		}

		public override void Submit()
		{
			this.DetectKey();
		}

		public void CancelDetecting()
		{
			this.Detecting = false;
		}

		private void DetectKey()
		{
			BackgroundSound.instance.PlaySoundIgnoringListener("MouseClick");
			this.Detecting = true;
		}

		private void Update()
		{
			if (!this.Detecting)
			{
				return;
			}
			// The outline is forced on every frame while detection lasts.
			this.ShowOutline(true);
			IEnumerable<VirtualKeyCode> enumerable = null;
            // Only keyboard key codes are checked, so gamepad buttons cannot be bound here.
            enumerable = VirtualKeyCode.AllKeyboardKeyCodes;
            if (enumerable != null)
            {
                foreach (VirtualKeyCode virtualKeyCode in enumerable)
                {
                    // The first key in enumeration order that went down this frame wins, and the
                    // loop stops there.
                    if (virtualKeyCode.GetKeyDown())
                    {
                        this.SetKeyCode(virtualKeyCode);
                        this.ShowOutline(false);
                        // Setting Detecting to false also calls UpdateAppearance, which replaces
                        // the "-" placeholder with the name of the new key.
                        this.Detecting = false;
                        break;
                    }
                }
            }
		}

		private void SetKeyCode(VirtualKeyCode code)
		{
			BackgroundSound.instance.PlaySoundIgnoringListener("MouseClick");
			this.Option.Selected = code;
		}

		protected override void UpdateAppearance()
		{
			base.UpdateAppearance();
			// Unity's overloaded null check is true for a destroyed object, so the method does
			// nothing once this line has been destroyed.
			if (this != null && this.keyCodeText != null)
			{
				this.keyCodeText.text = (this.Detecting ? "-" : this.Option.SelectedName);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.ShowOutline(base.IsSelected);
		}

		public override void OnSelect()
		{
			base.OnSelect();
			this.ShowOutline(true);
		}

		public override void OnDeselect()
		{
			base.OnDeselect();
			// Losing selection abandons a detection in progress and unregisters the blocking set.
			this.Detecting = false;
			this.ShowOutline(false);
		}

		/// <summary>
		/// This hides the base method instead of overriding it. Calls from OptionLine, such as in
		/// its OnSelect and OnCursorEnter, still run the base version that recolours the name text,
		/// while calls made in this class toggle only the outline image.
		/// </summary>
		private new void ShowOutline(bool value)
		{
			if (this.m_OutlineImage == null)
			{
				return;
			}
			this.m_OutlineImage.enabled = value;
		}

		protected override void OnCursorEnter()
		{
			base.OnCursorEnter();
			this.ShowOutline(true);
		}

		protected override void OnCursorExit()
		{
			base.OnCursorExit();
			this.ShowOutline(false);
		}
	}
}

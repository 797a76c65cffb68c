/*
 * Base class for settings rows, each bound to one Option. Init stores the option and builds a
 * MappingSet that maps AltLeft and AltRight to Decrease and Increase; the set is registered with
 * the root's MappingController only while the row is selected. While the row is enabled, it
 * listens for option value changes and language changes and redraws through UpdateAppearance.
 * Subclasses extend UpdateAppearance and ShowOutline to draw their own parts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public abstract class OptionLine : CustomSelectable
	{
		[SerializeField]
		private Text nameText;

		[SerializeField]
		protected Color selectedTextColor;

		[SerializeField]
		protected Color defaultTextColor;

		/// <summary>
		/// Named from the option's name plus "_Main"; it is built in Init, so Init must run before
		/// the row is selected.
		/// </summary>
		private MappingSet m_MainMappings;

		/// <summary>
		/// Stops the handlers from being added twice when both Init and OnEnable call Subscribe.
		/// </summary>
		private bool subscribed;

		protected Option Option
		{
			get;
			private set;
		}

		protected void Init(Option option)
		{
			this.Option = option;
			this.m_MainMappings = new MappingSet(this.Option.Name + "_Main", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
                {
                    InputAction.AltLeft,
                    this.OnLeft
                },
                {
                    InputAction.AltRight,
                    this.OnRight
                }
            });
			// An inactive row subscribes later, from OnEnable.
			if (base.isActiveAndEnabled)
			{
				this.Subscribe();
			}
		}

		private void Subscribe()
		{
			if (this.subscribed)
			{
				return;
			}
			this.subscribed = true;
			if (this.Option != null)
			{
				this.Option.OnValueChange += this.UpdateAppearance;
			}
			if (LocalizationSystem.GetInstance() != null)
			{
				LocalizationSystem.GetInstance().LanguageChangedEvent += this.UpdateAppearance;
			}
			// Redraws at once, so the row shows current values without waiting for the first
			// change event.
			this.UpdateAppearance();
		}

		private void Unsubscribe()
		{
			if (!this.subscribed)
			{
				return;
			}
			this.subscribed = false;
			if (this.Option != null)
			{
				this.Option.OnValueChange -= this.UpdateAppearance;
			}
			if (LocalizationSystem.GetInstance() != null)
			{
				LocalizationSystem.GetInstance().LanguageChangedEvent -= this.UpdateAppearance;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.Subscribe();
			// The outline is shown on enable only for the selected row, and only if it is
			// interactable or the root allows selecting rows that are not interactable.
			this.ShowOutline(base.IsSelected && (base.Interactable || this.Root.SelectNotInteractable));
		}

		private void OnDisable()
		{
			this.Unsubscribe();
		}

		public override void OnSelect()
		{
			base.OnSelect();
			if (this.Root.MappingController != null)
			{
				this.Root.MappingController.RegisterMapping(this.m_MainMappings);
			}
			this.ShowOutline(true);
		}

		public override void OnDeselect()
		{
			base.OnDeselect();
			if (this.Root.MappingController != null)
			{
				this.Root.MappingController.UnregisterMapping(this.m_MainMappings);
			}
			this.ShowOutline(false);
		}

		protected virtual void UpdateAppearance()
		{
			this.nameText.text = this.Option.Name;
		}

		public void NextOption()
		{
			BackgroundSound.instance.PlaySoundIgnoringListener("MouseClick");
			this.Option.Increase();
		}

		public void PreviousOption()
		{
			BackgroundSound.instance.PlaySoundIgnoringListener("MouseClick");
			this.Option.Decrease();
		}

		private void OnLeft(InputKeyActionType type)
		{
			// Only Down steps the value, so each press changes it once.
			if (type != InputKeyActionType.Down)
			{
				return;
			}
			this.PreviousOption();
		}

		private void OnRight(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
			{
				return;
			}
			this.NextOption();
		}

		protected virtual void ShowOutline(bool value)
		{
			this.nameText.color = (value ? this.selectedTextColor : this.defaultTextColor);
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

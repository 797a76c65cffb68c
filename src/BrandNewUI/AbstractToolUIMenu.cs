/*
 * Runs a tree of toolbar menus, where each entry pairs a button with an optional submenu.
 * Activating a menu registers its root's input mappings and subscribes to each child's Finished
 * and Canceled events and each button's submit; deactivating undoes all of it. Submitting a button
 * opens that entry's submenu and closes the others, or finishes the menu if the entry has no
 * submenu. Finishing closes the menu and raises Finished, which the parent hears and handles the
 * same way, so completion climbs to the top. The Back input cancels the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI 
{
	/// <summary>
	/// A null Menu turns the button into a leaf: submitting it finishes the whole chain instead of
	/// opening anything (see OnButtonSubmit).
	/// </summary>
	[Serializable]
	public class ChildMenu
	{
		public AbstractToolUIMenu Menu;

		public CustomSelectable Button;
	}

	public class AbstractToolUIMenu : SelectableRootPlayerUIBehaviour
	{
		[SerializeField] protected ChildMenu[] m_ChildMenus; 

		public virtual bool Active { get; protected set; }

		public event Action Canceled = delegate {};

		public event Action Finished = delegate {};

		public event Action AnyChildCanceled = delegate {};

		public event Action Activated = delegate {};

		public event Action Deactivated = delegate {};

		public bool AnyChildActive
		{
			// Entries with a null Menu count as inactive.
			get { return m_ChildMenus.Any(m => m.Menu != null ? m.Menu.Active : false); }
		}

		private Action<Vector2> m_EmptyDelegate = delegate {};

		/// <summary>
		/// Bound to Back in OnInit; only key-down acts, so hold and release events of the same
		/// press do nothing.
		/// </summary>
		protected void Cancel(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
				return;
			SetActive(false);
			Canceled();
			Player.NewTutorial.AuthNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.BackAction, "ToolbarMenu"));
		}

		protected override void OnInit()
		{
			base.OnInit();

			// Added to Root.MainMappings rather than registered directly; OnActivate and
			// OnDeactivated register and unregister Root's mappings.
			Root.MainMappings = Root.MainMappings.Add(new MappingSet("AbstractToolUI", new Dictionary<InputAction, Action<InputKeyActionType>>()
			{
				{ InputAction.Back, Cancel }
			}));

			// Runs the deactivation path once, so the menu starts inactive with its root mappings
			// unregistered.
			OnDeactivated();
		}
		
		public virtual void Open()
		{
			if (!Active)
				SetActive(true);
		}

		public virtual void Close()
		{
			if (Active)
			{
				SetActive(false);
				// Closing cascades down, so no submenu stays open under a closed parent.
				foreach (var menu in m_ChildMenus)
				{
					if (menu.Menu != null)
						menu.Menu.Close();
				}
			}
		}

		private void OnDisable()
		{
			SetActive(false);
		}

		/// <summary>
		/// Open and Close check Active first, but a direct call here does not.
		/// </summary>
		public virtual void SetActive(bool value)
		{
			Active = value;
			if (value)
			{
				OnActivate();

				// The coroutine runs on the shared JobMaker, not on this component.
				JobMaker.jobMaker.StartCoroutine(ОйЕбалАналНадоЖдатьПокаВключитсяGameObject());

			}
			else
				OnDeactivated();
		}

		private System.Collections.IEnumerator ОйЕбалАналНадоЖдатьПокаВключитсяGameObject()
		{
			// Waits one frame, then selects the first item for any device other than the keyboard.
			yield return null;
			if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
				Root.SelectFirst();
		}

		protected virtual void OnActivate()
		{
			if (!Initialized)
				return;

			Root.RegisterMapping();
			foreach (var menu in m_ChildMenus)
			{
				if (menu.Menu != null)
				{
					menu.Menu.Finished += Finish;
					menu.Menu.Canceled += ChildCanceled;
				}
				if (menu.Button != null)
				{
					menu.Button.Submited += OnButtonSubmit;
				}
			}

			Activated();
		}

		protected virtual void OnDeactivated()
		{
			if (!Initialized)
				return;

			Root.UnregisterMapping();
			ResetInteraction();
			foreach (var menu in m_ChildMenus)
			{
				if (menu.Menu != null)
				{
					menu.Menu.Finished -= Finish;
					menu.Menu.Canceled -= ChildCanceled;
				}
				if (menu.Button != null)
				{
					menu.Button.Submited -= OnButtonSubmit;
				}
			}
			Root.DeselectCurrent();
			Deactivated();
		}

		protected virtual void OnButtonSubmit(CustomSelectable s)
		{
			foreach (var menu in m_ChildMenus)
			{
				// The matching entry opens its submenu and every other entry's submenu closes; a
				// leaf button finishes at once and returns, so later entries are not visited.
				if (menu.Button == s)
				{
					if (menu.Menu != null)
						menu.Menu.Open();
					else
					{
						Finish();
						return;
					}
				}
				else
				{
					if (menu.Menu != null)
						menu.Menu.Close();
				}
			}
		}

		protected virtual void ChildCanceled()
		{
			ResetInteraction();
			AnyChildCanceled();
		}

		protected virtual void Finish()
		{
			ResetInteraction();
			// Close runs before Finished is raised; a parent subscribed in OnActivate then runs
			// its own Finish.
			Close();
			Finished();
		}

		private void ResetInteraction()
		{
			foreach (var menu in m_ChildMenus)
			{
				menu.Button.Interactable = true;
				var anim = menu.Button.GetComponent<ToolbarAnimatedButton>();
				if (anim != null)
					anim.BlockAnimation = false;
			}
		}

		protected override void WasSelected(CustomSelectable s) {}

		protected override void OnUpdate()
		{
			
		}
	}

}

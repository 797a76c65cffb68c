/*
 * A toolbar button that runs the base submit handling, then opens or queues its configured window.
 * It does nothing more if it is not interactable, has no window type, or is inactive in the
 * hierarchy.
 */
using UnityEngine;

namespace BrandNewUI
{
	public class WindowToolbarButton : ToolbarAnimatedButton
	{
		[SerializeField]
		private WindowType m_WindowType;

		public override void OnSubmit()
		{
			base.OnSubmit();
			
			if(!Interactable)
			{
				return;
			}
			if(m_WindowType == WindowType.None)
			{
				return;
			}

			if(!this.gameObject.activeInHierarchy)
			{
				return;
			}

			Player.Windows.OpenOrQueueWindow(m_WindowType);
		}
	}
}

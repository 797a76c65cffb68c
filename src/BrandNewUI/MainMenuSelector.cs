/*
 * Shows a free mouse cursor while the keyboard is the current input device, and hides and locks it
 * for a gamepad, rechecking on each device change event.
 */
using UnityEngine;

namespace BrandNewUI
{
	public class MainMenuSelector : MonoBehaviour
	{
		[SerializeField]
		private MappingController MappingController;

		private void Start()
		{
			if (MappingController != null)
			{
				MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
				UpdateCursorView();
			}
		}

		private void OnDestroy()
		{
			if (MappingController != null)
			{
				// Unsubscribes so the controller stops calling back into this destroyed object.
				MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
			}
		}

		private void OnCurrentInputDeviceChanged()
		{
			UpdateCursorView();
		}

		private void UpdateCursorView()
		{
			if (!(MappingController == null))
			{
				switch (MappingController.CurrentInputDevice)
				{
				case InputDeviceType.Keyboard:
					Cursor.visible = true;
					Cursor.lockState = CursorLockMode.None;
					break;
				case InputDeviceType.GamePad:
					Cursor.visible = false;
					Cursor.lockState = CursorLockMode.Locked;
					break;
				}
			}
		}
	}
}

/*
 * Info window for a complex entrance that closes itself on enter or a close button, destroying its
 * object after a click sound.
 */
using System;
using UnityEngine;

namespace TwilightZone
{
	public class ComplexEntranceWindow : MonoBehaviour
	{
		private void Start()
		{
			this.mpText.SetActive(false);
		}

		public void SetTerminal(DoorLabTerminal terminal)
		{
			this.terminal = terminal;
		}

		public void PressEnter()
		{
			this.CloseWindowButton();
		}

		public void CloseWindowButton()
		{
			BackgroundSound.instance.PlaySound("MouseClick", 0f);
			this.CloseWindow(this.myID);
		}

		/// <summary>
		/// Destroys the window only when the given id equals myID, so other windows' ids can be
		/// passed without effect.
		/// </summary>
		public void CloseWindow(string _id)
		{
			if (_id == this.myID)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		public string myID = "complexentrance";

		public GameObject mpText;

		private DoorLabTerminal terminal;
	}
}

/*
 * Serializable pair of a chat Text element and an isFull flag.
 */
using System;
using UnityEngine.UI;

namespace TwilightZone
{
	[Serializable]
	public class LauraChatPart
	{
		public Text chatText;

		public bool isFull;
	}
}

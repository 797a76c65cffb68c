/*
 * Holds a text label and a public TimeToDestroy value that callers set and read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class Bubble : MonoBehaviour
	{
		[SerializeField]
		private Text m_Text;

		[HideInInspector]
		public float TimeToDestroy;

		public void SetText(string text)
		{
			m_Text.text = text;
		}
	}
}

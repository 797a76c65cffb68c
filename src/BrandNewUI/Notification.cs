/*
 * Base notification view that exposes its main text and the alpha of the required CanvasGroup,
 * which is looked up lazily; TimeLeft is plain state kept for callers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	[RequireComponent(typeof(CanvasGroup))]
	public class Notification : MonoBehaviour
	{
		[SerializeField]
		protected Text m_MainText;

		private CanvasGroup m_CanvasGroup;

		public float Alpha
		{
			get
			{
				return CanvasGroup.alpha;
			}
			set
			{
				CanvasGroup.alpha = value;
			}
		}

		public float TimeLeft
		{
			get;
			set;
		}

		public string Text
		{
			get
			{
				return m_MainText.text;
			}
		}

		private CanvasGroup CanvasGroup
		{
			get
			{
				if (m_CanvasGroup == null)
				{
					m_CanvasGroup = GetComponent<CanvasGroup>();
				}
				return m_CanvasGroup;
			}
		}

		public void SetMainText(string text, Color textColor = default(Color))
		{
			m_MainText.gameObject.SetActive(true);
			m_MainText.text = text;
			// The default color (all zeros) means no color was passed, so white is used instead.
			m_MainText.color = ((!(textColor == default(Color))) ? textColor : Color.white);
		}
	}
}

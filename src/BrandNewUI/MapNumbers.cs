/*
 * Builds a row or column of cell index labels beside the map and keeps their spacing in step with
 * the map's zoom.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class MapNumbers : MonoBehaviour
	{
		private enum Dir
		{
			Horizontal,
			Vertical
		}

		[SerializeField]
		private Dir m_Dir;
		[SerializeField]
		private Text m_TextPrefab;
		[SerializeField]
		private HorizontalOrVerticalLayoutGroup m_LayoutGroup;
		private RectTransform m_Content;

		public RectTransform ContentTransform
		{
			get
			{
				if (m_Content == null)
				{
					m_Content = m_LayoutGroup.transform as RectTransform;
				}
				return m_Content;
			}
		}

		/// <summary>
		/// Creates size labels counting up from 0, or down to 0 when reverse is true; size 3
		/// reversed gives 2, 1, 0.
		/// </summary>
		public void Init(int size, bool reverse)
		{
			if (!reverse)
			{
				for (int i = 0; i < size; i++)
				{
					Text label = Object.Instantiate(m_TextPrefab, m_LayoutGroup.transform);
					label.text = i.ToString();
				}
			}
			else
			{
				for (int num = size - 1; num >= 0; num--)
				{
					Text label = Object.Instantiate(m_TextPrefab, m_LayoutGroup.transform);
					label.text = num.ToString();
				}
			}
		}

		/// <summary>
		/// Spacing is the extra width a tile gains at this scale, so scale.x of 2 adds one tile
		/// size between labels; half of it, truncated, pads the leading edge.
		/// </summary>
		public void SetScale(Vector3 scale)
		{
			m_LayoutGroup.spacing = TileTemplate.size * scale.x - TileTemplate.size;
			if (m_Dir == Dir.Horizontal)
			{
				m_LayoutGroup.padding.left = (int)m_LayoutGroup.spacing / 2;
			}
			else
			{
				m_LayoutGroup.padding.bottom = (int)m_LayoutGroup.spacing / 2;
			}
		}
	}
}

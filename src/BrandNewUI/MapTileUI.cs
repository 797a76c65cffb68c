/*
 * One map tile image placed on a grid under a root, shown tinted with the closed colour until Open
 * turns it white.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class MapTileUI : PlayerUIBehaviour
	{
		private RawImage m_Image;
		[SerializeField]
		private Color m_ClosedColor;
		[SerializeField]
		private Sprite m_EmptySprite;

		/// <summary>
		/// Looked up once from the children and then cached.
		/// </summary>
		public RawImage Image
		{
			get
			{
				if (!(m_Image == null))
				{
					return m_Image;
				}
				return m_Image = GetComponentInChildren<RawImage>();
			}
		}

		public RectTransform RectTransform
		{
			get
			{
				return (RectTransform)base.transform;
			}
		}

		protected override void OnInit()
		{
		}

		protected override void OnUninit()
		{
		}

		protected override void OnUpdate()
		{
		}

		/// <summary>
		/// Anchors the tile at the centre of its cell, so index (2, 3) with size 32 gives position
		/// (80, 112). A null sprite falls back to the empty sprite, and every tile starts closed.
		/// </summary>
		public void Setup(RectTransform root, Index index, Direction direction, int m_Size, Sprite sprite)
		{
			base.gameObject.name = "Tile: " + index.ToString();
			RectTransform.SetParent(root);
			RectTransform.sizeDelta = Vector2.one * m_Size;
			RectTransform.localScale = Vector3.one;
			RectTransform.anchoredPosition = new Vector2(index.x + 0.5f, index.y + 0.5f) * m_Size;
			RectTransform.localRotation = direction.ToUIRotation();
			if (sprite == null)
			{
				Image.texture = m_EmptySprite.texture;
			}
			else
			{
				Image.texture = sprite.texture;
			}
			Close();
		}

		public void Close()
		{
			Image.color = m_ClosedColor;
		}

		public void Open()
		{
			Image.color = Color.white;
		}
	}
}
